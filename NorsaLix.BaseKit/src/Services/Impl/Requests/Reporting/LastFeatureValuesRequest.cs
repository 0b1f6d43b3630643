/*
 * Sends device uids and feature ids; the constructor creates both lists empty, so callers can add
 * at once and an untouched list goes out as [] rather than null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    public class LastFeatureValuesRequest : AbstractRequest
    {
        [JsonProperty("deviceUids")]
        public List<String> DeviceUids { get; set; }

        [JsonProperty("featureIds")]
        public List<int> FeatureIds { get; set; }

        public LastFeatureValuesRequest()
        {
            DeviceUids = new List<string>();
            FeatureIds = new List<int>();
        }
    }
}
