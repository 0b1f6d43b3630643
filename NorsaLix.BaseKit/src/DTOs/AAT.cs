/*
 * Deserializes a JSON payload holding a token string, a numeric user ID and a session ID.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class AAT
    {
        [JsonProperty("token")]
        public string AatToken { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("session_id")]
        public string SessionId { get; set; }
    }
}
