/*
 * Reads a single string from "data", the same key SelectResponse uses.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class TextDataResponse : AbstractResponse
    {
        [JsonProperty("data")]
        public String Text { get; set; }
    }
}
