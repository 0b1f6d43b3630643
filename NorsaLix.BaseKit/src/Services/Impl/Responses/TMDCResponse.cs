/*
 * IsSuccessful has no JsonProperty, so Newtonsoft matches it by its property name.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class TMDCResponse : AbstractResponse
    {
        public bool IsSuccessful { get; set; }
    }
}
