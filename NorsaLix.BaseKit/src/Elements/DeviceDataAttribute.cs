/*
 * A field data attribute that also carries a callback name read from "device-data-callback".
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DeviceDataAttribute:FieldDataAttribute
    {
        [JsonProperty("device-data-callback")]
        public string Callback { get; set; }
    }
}
