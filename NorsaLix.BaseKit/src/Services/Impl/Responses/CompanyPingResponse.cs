/*
 * Reads the numeric app-version reported by a company ping; an absent key leaves zero.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class CompanyPingResponse : AbstractResponse
    {

        [JsonProperty("app-version")]
        public int AppVersion { get; set; }        

    }
}
