/*
 * Names a data source plus device and feature ids; the constructor starts both id lists empty, so
 * unset ones are sent as [] rather than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class ReportingDataSourceRequest : AbstractRequest
    {
        [JsonProperty("deviceUids")]
        public List<String> DeviceUUIDs { get; set; }

        [JsonProperty("featureIds")]
        public List<int> FeatureIds { get; set; }

        [JsonProperty("datasourceUid")]
        public String DatasourceUUID { get; set; }

        public ReportingDataSourceRequest()
        {
            DeviceUUIDs = new List<string>();
            FeatureIds = new List<int>();
        }
    }
}
