/*
 * Json.NET model that maps string keys to lists of FeatureValue entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    [JsonObject(MemberSerialization.OptIn)]
    public class StreamData
    {
        [JsonProperty("deviceUidFeatureIdUnixTsFeatureValueMap")]
        public Dictionary<string, List<FeatureValue>> deviceFeatures;

        /// <summary>
        /// Creating the dictionary here keeps the field non-null even when the JSON lacks its key.
        /// </summary>
        public StreamData()
        {
            deviceFeatures = new Dictionary<string, List<FeatureValue>>();
        }
    }
}
