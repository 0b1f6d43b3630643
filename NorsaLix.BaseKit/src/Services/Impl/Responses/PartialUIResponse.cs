/*
 * Deserializes a ViewContainer from the container key of the response.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class PartialUIResponse : AbstractResponse
    {

        [JsonProperty("container")]
        public ViewContainer Container { get; set;  }
    }
}
