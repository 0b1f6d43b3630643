/*
 * One value of a feature on a device, with two Unix timestamp fields. The value is always held as
 * a string, whatever kind of data it carries.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace NorsaLix.BaseKit.DTOs
{
    public class FeatureMeasurementDto
    {
        [JsonProperty("deviceUid")]
        public string DeviceUid { get; set; }

        [JsonProperty("featureId")]
        public int FeatureId { get; set; }

        [JsonProperty("unixTsMs")]
        public long UnixTsMs { get; set; }

        [JsonProperty("unixTsUs")]
        public long UnixTsUs { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

}
