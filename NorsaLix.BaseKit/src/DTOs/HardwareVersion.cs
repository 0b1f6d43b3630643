/*
 * Json.NET model holding one version string read from the hw_version key.
 */
using System;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HardwareVersion
    {
        #region Public Properties

        [JsonProperty("hw_version")]

        public string Version { get; set; }

        #endregion
    }
}
