/*
 * Json.NET model of one page of raw reporting results: paging numbers, total and maximum result
 * counts, flags for truncation and stale configuration, and evicted feature names.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TsNonAggRawResultPaginatedDto : ReportingBaseResponse
    {
        #region Public Properties

        [JsonProperty("basedOnStaleConfiguration")]
        public bool BasedOnStaleConfiguration { get; set; }
        [JsonProperty("evictedFeatureNames")]
        public List<string> EvictedFeatureNames { get; set; }
        [JsonProperty("maxResultCount")]
        public int MaxResultCount { get; set; }
        [JsonProperty("page")]
        public int Page { get; set; }
        [JsonProperty("resultsPerPage")]
        public int ResultsPerPage { get; set; }
        [JsonProperty("totalResultCount")]
        public int TotalResultCount { get; set; }
        [JsonProperty("wasMoreResultsThanMax")]
        public bool WasMoreResultsThanMax { get; set; }

        /// <summary>
        /// String-to-string map read from resTypes; nothing in this type checks it against the keys
        /// in ResValues.
        /// </summary>
        [JsonProperty("resTypes")]
        public Dictionary<string, string> ResTypes { get; set; }

        /// <summary>
        /// One dictionary per result, with every value kept as a string, so numeric values must be
        /// parsed by the reader.
        /// </summary>
        [JsonProperty("resValues")]
        public List<Dictionary<string, string>> ResValues { get; set; }

        #endregion
    }
}
