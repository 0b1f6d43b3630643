/*
 * ButtonContainer that adds ValidateUrl, read from the JSON key callback.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ValidateButtonContainer : ButtonContainer
    {
        [JsonProperty("callback")]
        public string ValidateUrl { get; set; }
    }
}
