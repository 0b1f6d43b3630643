/*
 * Json.NET model holding two URL strings, one for devices and one for device groups; UIBase gives
 * both a default.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceSelection
    {
        #region Public Properties

        [JsonProperty("device-url")]
        public string DeviceUrl { get; set; }

        [JsonProperty("group-url")]
        public string GroupUrl { get; set; }

        #endregion
    }
}
