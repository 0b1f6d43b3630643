/*
 * Maps one trip definition from JSON through Json.NET attributes, with key names that mix
 * underscores and hyphens. Only route_name is nullable, so a missing route_name leaves null.
 * Missing integer keys leave 0, and a missing data-features leaves null.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit
{
    public class GenericReportingTrip
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("callback")]
        public string Callback { get; set; }

        [JsonProperty("route_name")]
        public int? RouteNameFeature { get; set; }

        /// <summary>
        /// feature-text fills a FeatureText object next to the numeric route_name.
        /// </summary>
        [JsonProperty("feature-text")]
        public FeatureText RouteNameFeatureText { get; set; }

        [JsonProperty("route_start")]
        public int RouteStartFeature { get; set; }

        [JsonProperty("route_end")]
        public int RouteEndFeature { get; set; }

        [JsonProperty("pos-feature")]
        public int RoutePosFeature { get; set; }

        [JsonProperty("data-features")]
        public int[] RouteDataFeatures { get; set; }


    }
}
