/*
 * Pairs a device group id with a link string; GridContainer keeps a list of these.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DeviceGroupLink
    {
        [JsonProperty("device-group-id")]
        public string DeviceGroupId { get; set; }
        [JsonProperty("link")]
        public string Link { get; set; }
    }
}
