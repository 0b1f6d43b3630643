/*
 * Common response shape read by Json.NET, with error data under several JSON names. IsError
 * decides failure from the numeric codes alone, and GetErrorMessage returns the first non-empty
 * text in a fixed priority order.
 */
using Newtonsoft.Json;
using System;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services
{
    public class AbstractResponse
    {
        [JsonProperty("error")]
        public Error Error { get; set; }

        [JsonProperty("errors")]
        public Error[] Errors { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        public Boolean IsError()
        {
            // Only Code and the Error object's two codes count here. A filled Errors array or
            // message text by itself doesn't mark an error.
            return Code != 0 || (Error != null && (Error.ErrorCode != 0 || Error.Code != 0));
        }

        public string GetErrorMessage()
        {
            // Priority is msg, then the error description, then the first entry of errors, then
            // description, and finally message, which may itself be null or empty.
            if (!String.IsNullOrEmpty(Msg))
            {
                return Msg;
            }
            if (Error != null && !String.IsNullOrEmpty(Error.ErrorDescription))
            {
                return Error.ErrorDescription;
            }
            if (Errors != null && Errors.Length > 0 && !String.IsNullOrEmpty(Errors[0].Message))
            {
                return Errors[0].Message;
            }
            if (!String.IsNullOrEmpty(Description))
            {
                return Description;
            }
            return Message;
        }
    }
}
