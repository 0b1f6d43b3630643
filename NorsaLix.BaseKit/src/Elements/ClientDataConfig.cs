/*
 * Names a client data field, the filter to apply to it and a relation URL, all read from JSON.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ClientDataConfig
    {
        [JsonProperty("field-name")]
        public string FieldName { get; set; }

        [JsonProperty("filter")]
        public FilterValue FilterValue { get; set; }

        [JsonProperty("relation-url")]
        public string RelationUrl { get; set; }
    }
}
