/*
 * Json.NET model pairing a message string with a uuid string; each is left null when its key is
 * absent.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IdentificationGatewayRequestResponse
    {
        #region Public Properties

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        #endregion

    }
}
