/*
 * Json.NET model combining one CuInfo object with a list of DevInfo entries taken from the devInfo
 * array.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LoginResponse
    {
        #region Public Properties

        [JsonProperty("cuInfo")]
        public CuInfo CuInfo { get; set; }

        [JsonProperty("devInfo")]
        public List<DevInfo> DevInfos { get; set; }

        #endregion
    }
}
