/*
 * DeviceGroup extended with child groups, an enabled flag and offline edit state. SQLite's
 * [Ignore] keeps Children, Enabled, the offline flags and TemporaryParentUUID out of tables.
 * ComponentID and ContentChanged are stored but kept out of JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class ExtendedDeviceGroup : DeviceGroup
    {

        [Ignore]
        [JsonIgnore]
        public List<ExtendedDeviceGroup> Children { get; set; }

        [Ignore]
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonIgnore]
        public string ComponentID { get; set; }

        // asInVisable stuff
        [Ignore]
        [JsonIgnore]
        public bool CanUIDeleteOffline { get; set; }

        [Ignore]
        [JsonIgnore]
        public bool CanUIRenameOffline { get; set; }

        [Ignore]
        [JsonIgnore]
        public string TemporaryParentUUID { get; set; }

        // content Changed 
        [JsonIgnore]
        public bool ContentChanged { get; set; }

    }


}
