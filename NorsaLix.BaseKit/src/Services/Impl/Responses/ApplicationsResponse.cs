/*
 * Deserializes the applications list together with the start options sent beside it under the
 * hyphenated key start-options.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ApplicationsResponse : AbstractResponse
    {
        [JsonProperty("applications")]
        public List<LandaRialication> Applications { get; set; }

        [JsonProperty("start-options")]
        public StartOptions StartOptions { get; set; }
    }
}
