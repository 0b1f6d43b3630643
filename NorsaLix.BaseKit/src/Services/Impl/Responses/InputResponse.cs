/*
 * Generic response pairing a typed data value with the same device fields as DeviceDetailResponse,
 * but without the interval default.
 */
using Newtonsoft.Json;
using System;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class InputResponse<T> : AbstractResponse
    {
        /// <summary>
        /// T is whatever the caller requests; Json.NET converts the data value into it or throws on
        /// a type mismatch.
        /// </summary>
        [JsonProperty("data")]
        public T Value { get; set; }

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

        [JsonProperty("feature_groups")]
        public Int64[] FeatureGroups { get; set; }

        [JsonProperty("tcus")]
        public Int64[] TCUs { get; set; }

        [JsonProperty("groups")]
        public Int64[] Groups { get; set; }

    }

}
