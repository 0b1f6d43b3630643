/*
 * Json.NET model carrying one token string, read from and written to the aat key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AuthorizationToken
    {
        #region Public Properties

        [JsonProperty("aat")]
        public string AatString { get; set; }

        #endregion
    }
}
