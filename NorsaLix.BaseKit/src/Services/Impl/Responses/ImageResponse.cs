/*
 * Reads a single url string from the response body.
 */
using Newtonsoft.Json;
using System;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ImageResponse : AbstractResponse
    {
        [JsonProperty("url")]
        public String URL { get; set; }
    }
}
