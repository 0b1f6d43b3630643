/*
 * Json.NET model pairing an integer message id with a session id string, each read from its
 * hyphenated key.
 */
using Newtonsoft.Json;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IdentificationDto
    {
        #region Public Properties

        [JsonProperty("message-id")]
        public int MessageId { get; set; }

        [JsonProperty("session-id")]
        public string SessionId { get; set; }

        #endregion
    }
}
