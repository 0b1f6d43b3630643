/*
 * Json.NET model holding one id string read from the cu-id key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CuInfo
    {
        #region Public Properties

        [JsonProperty("cu-id")]
        public string CuId { get; set; }

        #endregion
    }
}
