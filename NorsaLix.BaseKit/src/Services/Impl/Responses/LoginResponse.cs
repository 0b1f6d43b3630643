/*
 * Maps the login reply; the user key carries the numeric user id.
 */
using System;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class LoginResponse : AbstractResponse
    {
        [JsonProperty("user")]
        public Int32 UserId { get; set; }
    }
}
