/*
 * Certificate record read from JSON as id, cert and privateKey fields.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class Certificate
    {
        /// <summary>
        /// Key has no JsonProperty attribute, so it is not mapped to any of the three named fields.
        /// </summary>
        public string Key { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("cert")]
        public string Value { get; set; }

        [JsonProperty("privateKey")]
        public string PrivateKey { get; set; }
    }
}
