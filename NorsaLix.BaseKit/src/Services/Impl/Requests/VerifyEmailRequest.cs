/*
 * Carries a user name and an email address on top of whatever AbstractRequest adds.
 */
using Newtonsoft.Json;
using System;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class VerifyEmailRequest : AbstractRequest
    {
        [JsonProperty("username")]
        public String UserName { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }
    }
}
