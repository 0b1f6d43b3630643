using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Filter values
    /// </summary>
    public class FilterValue
    {
        /// <summary>
        /// Column name
        /// </summary>
        [JsonProperty("column-name")]
        public string ColumnName { get; set; }
        /// <summary>
        /// Column value
        /// </summary>
        [JsonProperty("column-value")]
        public string ColumnValue { get; set; }
        /// <summary>
        /// Whether the filter is a placeholder
        /// </summary>
        [JsonProperty("is-placeholder")]
        public bool IsPlaceholder { get; set; }
        /// <summary>
        /// Convert case
        /// </summary>
        [JsonProperty("convert-case")]
        public string ConvertCase { get; set; }
    }
}
