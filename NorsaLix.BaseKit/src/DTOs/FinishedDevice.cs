/*
 * Device data with an access token, name, ecosystem id and certificate password. EncryptionMode
 * defaults to "CBC" unless the JSON sets another value.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class FinishedDevice
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("ecosystemId")]
        public string Ecosystem { get; set; }
        [JsonProperty("encryptionMode")]
        public string EncryptionMode { get; set; } = "CBC";
        [JsonProperty("certificatePassword")]
        public string CertificatePassword { get; set; }
    }
}
