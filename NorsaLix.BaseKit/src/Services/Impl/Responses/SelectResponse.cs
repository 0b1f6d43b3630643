/*
 * Holds the reply's "data" field as one string on top of AbstractResponse.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class SelectResponse : AbstractResponse
    {
        [JsonProperty("data")]
        public string Value { get; set; }
    }
}
