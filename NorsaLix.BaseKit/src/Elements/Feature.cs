/*
 * A feature entry read from JSON, with a title, a numeric id and a data type name kept as a
 * string.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class Feature
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("datatype")]
        public string DataType { get; set; }
    }
}
