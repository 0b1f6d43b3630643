using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.DTOs
{
    public class AdditionalConfig
    {
        [JsonProperty("menu-elements")]
        public AdditionalMenuElementsConfig MenuElements { get; set; } = new AdditionalMenuElementsConfig();

        [JsonProperty("data-formats")]
        public DataFormats DataFormats { get; set; }

        /// <summary>
        /// (Optional) The colors to use to display multiple measurements of a timeseries in charts and other report containers
        /// </summary>
        [JsonProperty("chart-colors")]
        public List<string> ChartColors { get; set; }

        /// <summary>
        /// Menu entries that optionally replace the webshop or compliance report entry (And only those two)
        /// </summary>
        [JsonProperty("links-by-device-group")]
        public List<DeviceGroupLink> LinksByDeviceGroup { get; set; }

        /// <summary>
        /// Ensures MenuElements and DataFormats are never null after plain construction;
        /// MenuElements is already set by its initializer, so the assignment here replaces it with
        /// a fresh default.
        /// </summary>
        public AdditionalConfig()
        {
            MenuElements = new AdditionalMenuElementsConfig();

            DataFormats = new DataFormats();
        }
    }
}
