/*
 * Device read from JSON with numeric id, name, uuid, enabled flag and image. IsSelected is kept
 * out of JSON and holds only local selection state.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class DeviceDto : IGenericReportingViewable
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonIgnore]
        public bool IsSelected { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }
    }
}
