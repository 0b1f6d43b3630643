/*
 * Json.NET model holding an AAT token object under the aat key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SSOCredentials
    {
        #region Public Properties

        [JsonProperty("aat")]
        public AAT AuthToken { get; set; }

        #endregion
    }
}
