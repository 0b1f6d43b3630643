/*
 * Describes a device data block from JSON: field settings for the device name, image settings for
 * the device image, and a submit entry. Its default size comes from DefaultSizes.DeviceContainer.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DeviceDataContainer:ContainerDataAware
    {
        [JsonProperty("device-name")]
        public FieldDataAttribute DeviceName { get; set; }
        
        [JsonProperty("device-image")]
        public ImageDataAttribute DeviceImage { get; set; }

        [JsonProperty("submit")]
        public SubmitAttribute Submit { get; set; }

        public override Size DefaultSize => DefaultSizes.DeviceContainer;
    }
}
