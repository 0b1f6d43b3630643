/*
 * Json.NET model for a list of device id strings read from the ids array.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    #region Map Options

    [JsonObject(MemberSerialization.OptIn)]
    public class AllDevicesList
    {
        /// <summary>
        /// Required.Default lets the ids key be absent, which leaves DevicesId null.
        /// </summary>
        [JsonProperty("ids", Required = Required.Default)]
        public List<string> DevicesId { get; set; }
    }

    #endregion
}
