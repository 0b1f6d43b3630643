/*
 * Shape of a reporting result: Results holds one ResultItem per row, each a column-to-value string
 * dictionary, plus one ResultTypes dictionary of column-to-type strings for the whole set;
 * ResultCountInfo reports the total count, the maximum and whether there were more results than
 * that maximum.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses.Reporting
{
    public class ReportingBaseResponse : AbstractResponse
    {
        [JsonProperty("results")]
        public Results Data { get; set; }

        [JsonProperty("resultCountInfo")]
        public ResultCountInfo ResultCountInfo { get; set; }
    }

    public class Results
    {
        [JsonProperty("resultItemValuesList")]
        public List<ResultItem> ResultItemValueList { get; set; }

        [JsonProperty("resultItemTypes")]
        public ResultTypes ResultItemTypes { get; set; }
    }

    public class ResultItem
    {
        /// <summary>
        /// Values are strings whatever the column type; ResultItemTypes holds the type text for
        /// each column.
        /// </summary>
        [JsonProperty("resValues")]
        public Dictionary<String, String> ResultItemValueList { get; set; }
    }

    public class ResultTypes
    {
        [JsonProperty("resTypes")]
        public Dictionary<String, String> ResultItemTypeList { get; set; }
    }

    public class ResultCountInfo
    {
        [JsonProperty("totalResultCount")]
        public int TotalResultCount { get; set; }

        [JsonProperty("maxResultCount")]
        public int MaxResultCount { get; set; }

        [JsonProperty("maxResultCountType")]
        public string MaxResultCountType { get; set; }

        [JsonProperty("wasMoreResultsThanMax")]
        public bool WasMoreResultsThanMax { get; set; }        
    }
}
