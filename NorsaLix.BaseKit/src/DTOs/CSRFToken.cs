/*
 * Json.NET model for a JSON object whose token key holds a string.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CSRFToken
    {
        #region Public Properties

        [JsonProperty("token")]
        public string Token { get; set; }

        #endregion
    }
}
