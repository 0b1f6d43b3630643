/*
 * Json.NET model pairing a code string with its description string, read from the code and
 * description keys.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DTCCode
    {

        #region Public Properties

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        #endregion
    }
}
