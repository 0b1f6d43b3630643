/*
 * Body holding only a company key; it does not derive from AbstractRequest.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class CompanyRequest
    {

        [JsonProperty("company-key")]
        public string CompanyKey { get; set; }
    }
}
