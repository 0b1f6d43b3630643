/*
 * Json.NET model holding one column name string.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TableColumnData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

}
