/*
 * Json.NET model of a data source with a long id and a name.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataSourceDto
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
