/*
 * Reads the data key as a plain string, left unparsed.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class KpiResponse : AbstractResponse
    {
        [JsonProperty("data")]
        public string Value { get; set; }
    }
}
