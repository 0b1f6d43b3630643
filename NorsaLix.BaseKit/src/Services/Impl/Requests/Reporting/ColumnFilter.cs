/*
 * Pairs a column name with a filter type string; DeviceDataRequestDto sends these in its
 * ColumnFilters list.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{

    public class ColumnFilter
    {
        [JsonProperty("columnName")] 
        public string ColumnName { get; set; }

        [JsonProperty("filterType")] 
        public string FilterType { get; set; }
    }
}
