using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Rows are keyed in SQLite by UUID, not by Id.
    /// </summary>
    public class DeviceGroup : IGenericReportingViewable
    {
        /// <summary>
        /// Human readable description. E.g. "Drukluchters".
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Numerical device identifier. E.g. 135.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// UUID serves as the SQLite primary key because Id may not be reliable, so two groups must
        /// never share a UUID.
        /// </summary>
        [PrimaryKey]
        // id could be wrong because of asInVisible
        [JsonProperty("uuid")]
        public string UUID { get; set;  }

        /// <summary>
        /// Numerical identifier of the parent group. If null then no parent exits. E.g. 164.
        /// </summary>
        [JsonProperty("parent_id")]
        public long? ParentId { get; set; }

        /// <summary>
        /// Human readable name. E.g. "Department of trade and industry".
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /* ignored once sqlite, in local memory json, condition for local app config (device selection set)*/
        [Ignore]
        [JsonIgnore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// This is not stored in SQLite, so the devices must be loaded again after the group is
        /// read from the database. The property is never null by default.
        /// </summary>
        [Ignore]
        public List<DeviceDto> Devices { get; set; } = new List<DeviceDto>();
    }
}
