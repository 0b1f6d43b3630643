/*
 * Json.NET model of an onboarding completion body: two flags, a name, a serial number, a MapPOI
 * and a list of reference values. There is no OptIn attribute, so every public member is
 * serialized, under the key in its JsonProperty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class OnboardingCompletePost
    {
        [JsonProperty("isNewTempAccount")]
        public bool IsNewTempAccount { get; set; }

        [JsonProperty("linkedToUi")]
        public bool LinkedToUi { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("poi")]
        public MapPOI Poi { get; set; }

        [JsonProperty("refDataValues")]
        public List<int> RefDataValues { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }
    }
}
