/*
 * Request body that serializes a single enabled flag as a JSON boolean.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ToggleRequest : AbstractRequest
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public ToggleRequest() { }
    }
}
