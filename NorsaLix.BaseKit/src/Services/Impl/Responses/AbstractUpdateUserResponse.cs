/*
 * Response shape for user update calls: a numeric code, an optional array of per-field UserError
 * entries and a message.
 */
using Newtonsoft.Json;
using System;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class AbstractUpdateUserResponse : AbstractResponse
    {
        [JsonProperty("code")]
        public Int32 Code { get; set; }

        [JsonProperty("errors")]
        public UserError[] UserErrors { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

    }
}
