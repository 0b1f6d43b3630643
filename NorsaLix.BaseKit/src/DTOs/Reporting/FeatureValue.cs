using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    /// <summary>
    /// One feature value of a device, as a JSON object.
    /// </summary>
    [JsonObject]
    public class FeatureValue
    {
        [JsonProperty("featureId")]
        public int featureId;
        [JsonProperty("unixTs")]
        public long unixTs;
        [JsonProperty("featureValue")]
        public object featureValue;
    }
}
