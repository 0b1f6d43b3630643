/*
 * Json.NET model holding one PEM text string read from the public_pem key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Certificate
    {
        #region Public Properties

        [JsonProperty("public_pem")]
        public string Pem { get; set; }

        #endregion
    }
}
