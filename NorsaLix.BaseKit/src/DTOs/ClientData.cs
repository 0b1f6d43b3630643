/*
 * Paged backend response whose results are rows of string column values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class ClientData
    {
        [JsonProperty("paging")]
        public Paging Paging { get; set; }

        [JsonProperty("meta")]
        public Meta Meta { get; set; }

        /// <summary>
        /// Each array entry is one row, mapping a column name to its value as a string.
        /// </summary>
        [JsonProperty("results")]
        public Dictionary<string, string>[] Results { get; set; }
    }
}
