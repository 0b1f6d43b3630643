/*
 * Carries a store id, a time window and device and feature id lists as snake_case JSON; it does
 * not derive from AbstractRequest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class CandyStoreRequest
    {

        [JsonProperty("candystore_id")]
        public long CandyStoreId { get; set; }

        [JsonProperty("from_ts")]
        public long From { get; set; }

        [JsonProperty("to_ts")]
        public long To { get; set; }

        /// <summary>
        /// Left null unless the caller assigns a list.
        /// </summary>
        [JsonProperty("device_ids")]
        public List<long> DeviceIds { get; set; }

        [JsonProperty("feature_ids")]
        public List<long> FeatureIds { get; set; }
    }
}
