/*
 * Device detail mapped from snake_case keys: identity, enabled state, image and name, plus id
 * arrays for feature groups, TCUs and groups.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class DeviceDetailResponse : AbstractResponse
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The three id arrays stay null when their keys are absent, so check them before
        /// iterating.
        /// </summary>
        [JsonProperty("feature_groups")]
        public Int64[] FeatureGroups { get; set; }

        [JsonProperty("tcus")]
        public Int64[] TCUs { get; set; }

        [JsonProperty("groups")]
        public Int64[] Groups { get; set; }

        /// <summary>
        /// Fetch interval for refresh values (seconds).
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get; set; } = 1;

    }
}
