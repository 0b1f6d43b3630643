using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    /// <summary>
    /// Marked as a JSON array container even though it holds fields of one value.
    /// </summary>
    [JsonArray]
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
