/*
 * Reporting data source definition, and a shorter reply carrying only the data source UUID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ReportingDataSourceDefinitionResponse : AbstractResponse
    {
        /// <summary>
        /// Public fields, not properties; Json.NET still maps them through their JsonProperty
        /// attributes, and the keys mix camelCase with a hyphenated UUID key.
        /// </summary>
        [JsonProperty("datasourceName")]
        public String DatasourceName;

        [JsonProperty("datasource-uuid")]
        public String DatasourceUUID;

        [JsonProperty("deviceGroupsToInclude")]
        public List<string> DeviceGroupsToInclude { get; set; }

        [JsonProperty("featureIdsToInclude")]
        public List<int> FeatureIdsToInclude { get; set; }
    }

    public class ReportingDataSourceResponse : AbstractResponse
    {
        [JsonProperty("datasource-uuid")]
        public String DatasourceUUID;
      
    }
}
