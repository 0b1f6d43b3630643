/*
 * Links a datasource UUID to the feature ids to stream. Features stays null when the JSON leaves
 * it out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class StreamConfiguration
    {
        public StreamConfiguration()
        {

        }
        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }
        [JsonProperty("features")]
        public List<int> Features { get; set; }
    }
}
