/*
 * Untyped counterpart of the candy store response: same range and source keys, no semantic tags,
 * and payload leaves left as Json.NET objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class DynamicCandyStoreResponse : AbstractResponse
    {
        [JsonProperty("ft")]
        public string From { get; set; }

        [JsonProperty("tt")]
        public string To { get; set; }

        [JsonProperty("ds")]
        public string DataSource { get; set; }

        [JsonProperty("p")]
        public Dictionary<string, Dictionary<string, Dictionary<string, Object>>> Payload { get; set; }

    }
}
