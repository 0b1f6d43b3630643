/*
 * Typed response whose short JSON keys map to a from/to range, a data source, semantic tags and a
 * payload.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class CandyStoreResponse<T>:AbstractResponse
    {
        [JsonProperty("ft")]
        public string From { get; set; }

        [JsonProperty("tt")]
        public string To { get; set; }

        [JsonProperty("ds")]
        public string DataSource { get; set; }

        /// <summary>
        /// Three string-keyed levels end in T values, so a leaf is read as Payload[a][b][c]; an
        /// absent key throws KeyNotFoundException.
        /// </summary>
        [JsonProperty("p")]
        public Dictionary<string, Dictionary<string, Dictionary<string, T>>> Payload { get; set; }

        [JsonProperty("st")]
        public Dictionary<string, string[]> SemanticTags { get; set; }

    }
}
