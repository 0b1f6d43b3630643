/*
 * Response holding a list of per-device statuses. Each DeviceStatus maps the JSON keys deviceUid,
 * status and connectivity to string properties with the same names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.DTOs
{
    public class DeviceStatusResponse : AbstractResponse
    {
        public List<DeviceStatus> DeviceStatuses { get; set; }

    }

    public class DeviceStatus
    {
        [JsonProperty("deviceUid")]
        public string deviceUid { get; set; }

        [JsonProperty("status")]
        public string status { get; set; }

        [JsonProperty("connectivity")]
        public string connectivity { get; set; }
    }
}
