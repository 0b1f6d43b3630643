/*
 * Json.NET model holding one id string read from the id key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class StartOptions
    {
        #region Public Properties

        [JsonProperty("id")]
        public string Id { get; set; }

        #endregion
    }
}
