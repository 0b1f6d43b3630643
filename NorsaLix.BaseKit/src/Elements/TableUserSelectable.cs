/*
 * Two JSON flags, devices and times, each false when absent.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TableUserSelectable
    {
        [JsonProperty("devices")]
        public bool Devices { get; set; }
        [JsonProperty("times")]
        public bool Times { get; set; }
    }
}
