/*
 * Json.NET model of one device entry: a numeric id, a device id string, a name, a type and two
 * long timestamps for creation and last connection. The timestamps stay raw long values, with no
 * conversion in this type.
 */
using System;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DevInfo
    {
        #region Public Properties

        [JsonProperty("create-timestamp")]
        public long CreateTimestamp { get; set; }

        [JsonProperty("dev-id")]
        public string DevId { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("last-con-timestamp")]
        public long LastConTimestamp { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        #endregion
    }
}
