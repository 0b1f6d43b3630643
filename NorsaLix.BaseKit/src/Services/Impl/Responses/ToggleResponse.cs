/*
 * Reads one enabled flag; a missing key leaves it false.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ToggleResponse : AbstractResponse
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
    }
}
