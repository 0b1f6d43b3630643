using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Every menu element is shown unless the JSON explicitly sets its flag to false.
    /// </summary>
    public class AdditionalMenuElementsConfig
    {
        [JsonProperty("show-cockpit")]
        public bool ShowCockpit { get; set; } = true;

        [JsonProperty("show-manual-position-update")]
        public bool ShowManualPositionUpdate { get; set; } = true;

        [JsonProperty("show-refresh-data")]
        public bool ShowRefreshData { get; set; } = true;

        [JsonProperty("show-app-info")]
        public bool ShowAppInfo { get; set; } = true;

        [JsonProperty("show-reload-app")]
        public bool ShowReloadApp { get; set; } = true;

        /// <summary>
        /// (Optional) if the device selector is to be shown.
        /// If false the balance is ignored and only the first configured device is selected
        /// </summary>
        [JsonProperty("show-device-selection")]
        public bool ShowDeviceSelection { get; set; } = true;
    }
}
