/*
 * One candy data source for map pins: an array of feature ids, an array of feature titles, a
 * source number kept as a string, and a long interval.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class PinCandyDataConfig
    {
        [JsonProperty("feature-ids")]
        public int[] FeatureIds { get; set; }
        [JsonProperty("feature-titles")]
        public string[] FeatureTitles { get; set; }
        [JsonProperty("candy-source-number")]
        public String CandySourceNumber { get; set; }
        [JsonProperty("candy-data-interval")]
        public long Interval { get; set; }
    }
}
