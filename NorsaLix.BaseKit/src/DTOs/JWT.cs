/*
 * Holds the access token string read from the JSON key access_token.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class JWT
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }
    }
}
