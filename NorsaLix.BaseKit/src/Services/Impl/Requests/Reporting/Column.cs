/*
 * Carries one reporting column name, which Json.NET serializes under the JSON key columnName.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    public class Column
    {
        [JsonProperty(PropertyName = "columnName")]
        public string ColumnName { get; set; }
    }
}
