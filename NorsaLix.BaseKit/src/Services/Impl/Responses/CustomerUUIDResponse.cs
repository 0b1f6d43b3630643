/*
 * Carries the customer UUID; it starts as an empty string rather than null when the key is absent.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class CustomerUUIDResponse : AbstractResponse
    {
        [JsonProperty("customer_uuid")]
        public String CustomerUUID { get; set; } = ""; 

    }
}
