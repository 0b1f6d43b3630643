/*
 * Has no access modifier, so it is internal to its assembly; carries a token and the new password
 * twice under hyphenated JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    class ResetPasswordRequest : AbstractRequest
    {
        [JsonProperty("token")]
        public String Token { get; set; }

        [JsonProperty("repeat-password")]
        public String RepeatPassword { get; set; }

        [JsonProperty("new-password")]
        public String NewPassword { get; set; }
    }
}
