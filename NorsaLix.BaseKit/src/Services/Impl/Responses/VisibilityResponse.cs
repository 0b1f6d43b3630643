/*
 * Reads one visible flag, left false when the reply lacks the key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class VisibilityResponse : AbstractResponse
    {
        [JsonProperty("visible")]
        public bool IsVisible { get; set; }
    }
}
