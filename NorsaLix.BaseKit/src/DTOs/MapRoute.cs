/*
 * Json.NET model of a route: an id, an ordered list of MapPoint entries, a colour string and a
 * float width.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapRoute
    {
        #region Public Properties

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("points")]
        public List<MapPoint> Points { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }
        [JsonProperty("width")]
        public float Width { get; set; } = 10f;

        #endregion

        /// <summary>
        /// These defaults cover keys the JSON omits: Points starts as an empty list rather than
        /// null, Color is DefaultColors.Route, and Width stays 10.
        /// </summary>
        public MapRoute()
        {
            Points = new List<MapPoint>();
            Color = DefaultColors.Route;
        }
    }
}
