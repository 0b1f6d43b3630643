/*
 * Json.NET wrapper that nests an Options object under the options key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SwitchPasswordWrapper
    {
        #region Public Properties

        [JsonProperty("options")]
        public Options Options { get; set; }

        #endregion
    }
}
