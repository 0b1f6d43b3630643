/*
 * Internal response that reads the data key into the Text string.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    class ImageDataResponse : AbstractResponse
    {
        [JsonProperty("data")]
        public String Text { get; set; }
    }
}
