using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.DTOs
{ 
    /// <summary>
    /// Sets up the two-column device picker: groups come from GroupUrl and devices from DeviceUrl.
    /// </summary>
    public class DeviceSelection
    {
        /// <summary>
        /// URL that returns the device groups for left column of device selection.
        /// </summary>
        [JsonProperty("group-url")]
        public string GroupUrl { get; set; }

        /// <summary>
        /// URL that returns the devices for right column of device selection.
        /// </summary>
        [JsonProperty("device-url")]
        public string DeviceUrl { get; set; }

        // DEPRECATED!!!!
        [JsonProperty("default-device")]
        public long DefaultDevice { get; set; }

        /// <summary>
        /// The UUID to use when no device has been selected.
        /// </summary>
        [JsonProperty("fallback-uuid")]
        public string FallbackDeviceUUID { get; set; }

        [JsonProperty("container")]
        public DeviceSelectionViewContainer Container { get; set; }

        [JsonProperty("context-menu-config")]
        public ContextMenuConfig ContextMenuConfig { get; set; }
    }
}
