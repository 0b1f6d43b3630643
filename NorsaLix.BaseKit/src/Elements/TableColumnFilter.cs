/*
 * JSON pair of two strings: the name of a table column and a filter type for it.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TableColumnFilter
    {
        public TableColumnFilter()
        {
        }

        [JsonProperty("column-name")]
        public string ColumnName { get; set; }

        [JsonProperty("filter-type")]
        public string FilterType { get; set; }
    }
}
