/*
 * Json.NET model of a map point with an id and coordinates. Deserialization bounds the
 * coordinates, and ToPosition converts the point for the XLabs geolocation API.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

using XLabs.Platform.Services.GeoLocation;

using NorsaLix.BaseKit.Utils.Miscellaneous;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapPoint
    {
        #region Public Properties

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Json.NET calls this after it fills the object. It passes Latitude through Clamp with
        /// bounds -90 and 90, and Longitude with -180 and 180. Points built in code, such as those
        /// from FromMapPoint, skip this step.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            Latitude = Latitude.Clamp(-90, 90);
            Longitude = Longitude.Clamp(-180, 180);
        }

        /// <summary>
        /// Only the two coordinates are copied; Id is dropped.
        /// </summary>
        public Position ToPosition()
        {
            return new Position()
            {
                Latitude = Latitude,
                Longitude = Longitude
            };
        }

        #endregion
    }
}
