/*
 * Wraps the Company object sent under the company-info key of the response.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class CompanyResponse : AbstractResponse
    {

        [JsonProperty("company-info")]
        public Company Company { get; set; }

    }
}
