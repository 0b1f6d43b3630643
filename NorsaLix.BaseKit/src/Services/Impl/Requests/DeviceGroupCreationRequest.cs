/*
 * Body for creating a device group; ParentId is nullable and, when unset, is written as JSON null
 * rather than left out.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class DeviceGroupCreationRequest : AbstractRequest
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("parent_id")]
        public Int64? ParentId { get; set; }

        [JsonProperty("enabled")]
        public Boolean Enabled { get; set; }
    }
}
