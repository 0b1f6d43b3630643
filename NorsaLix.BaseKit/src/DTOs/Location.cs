/*
 * Json.NET model of a latitude and longitude pair; unlike MapPoint, it does no clamping after
 * deserialization.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Location
    {
        #region Public Properties

        [JsonProperty("latitude")]
        public double latitude { get; set; }

        [JsonProperty("longitude")]
        public double longitude { get; set; }

        #endregion
    }
}
