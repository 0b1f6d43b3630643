/*
 * JSON shape that pairs a configuration key string with a list of integer feature values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class StreamDataConfig
    {
        [JsonProperty("config-key")]
        public string ConfigKey { get; set; }

        [JsonProperty("features")]
        public List<int> Features { get; set; }
    }

}
