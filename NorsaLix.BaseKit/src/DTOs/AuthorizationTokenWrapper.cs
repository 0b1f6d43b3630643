/*
 * Json.NET wrapper that nests an AuthorizationToken object under the authorization_token key of a
 * JSON object.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AuthorizationTokenWrapper
    {
        #region Public Properties

        [JsonProperty("authorization_token")]

        public AuthorizationToken AuthToken { get; set; }

        #endregion

    }
}
