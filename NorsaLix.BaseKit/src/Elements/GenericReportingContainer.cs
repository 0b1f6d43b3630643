/*
 * A view container for a reporting screen that holds the device, time and geofence tab flags, the
 * time and device settings under the "mapoptions" keys, and a link.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    public class GenericReportingContainer: ViewContainer
    {
        public override Size DefaultSize => DefaultSizes.MapOptions;

        /// <summary>
        /// The three tab flags are bools, so a tab is false unless the JSON sets it to true.
        /// </summary>
        [JsonProperty("device-tab")]
        public bool DeviceTabEnabled { get; set; }

        [JsonProperty("time-tab")]
        public bool TimeTabEnabled { get; set; }

        [JsonProperty("geofence-tab")]
        public bool GeofenceTabEnabled { get; set; }

        [JsonProperty("mapoptions-time")]
        public GenericReportingTime GenericReportingTimeContainer{ get; set; }

        [JsonProperty("mapoptions-device")]
        public GenericReportingDevice GenericReportingDeviceContainer { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }
    }
}
