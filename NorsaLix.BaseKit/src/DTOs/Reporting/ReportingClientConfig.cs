/*
 * Plain holder of public fields for device uuids, feature ids, and data source and customer uuids;
 * both lists start null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class ReportingClientConfig
    {
        public List<string> DeviceUUIDs;
        public List<int> FeatureIds;
        public string DatasourceUUID;
        public string CustomerUUID;
    }
}
