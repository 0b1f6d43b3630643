/*
 * Json.NET model of an object carrying a name, a serial number, an installation flag, an
 * onboarding version string, integer reference values, and nested device and point-of-interest
 * objects. OptIn means only these seven tagged properties are read or written, under the keys
 * named in their attributes.
 */
using Newtonsoft.Json;

using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CUDataPost
    {
        #region Public Properties

        [JsonProperty("custom_device_json")]
        public CustomDeviceJson CustomDeviceJson { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("need_install")]
        public bool NeedInstallation { get; set; }

        [JsonProperty("onboardingversion")]
        public string OnboardingVersion { get; set; }

        /// <summary>
        /// Because MapPOI extends MapPoint, its coordinate clamping runs whenever this object is
        /// read back from JSON.
        /// </summary>
        [JsonProperty("poi")]
        public MapPOI MapPOI { get; set; }

        [JsonProperty("refDataValues")]
        public int[] RefDataValues { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        #endregion
    }
}
