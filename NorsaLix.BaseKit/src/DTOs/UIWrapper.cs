/*
 * Json.NET root wrapper that nests a UIBase under the ui key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UIWrapper
    {
        #region Public Properties

        [JsonProperty("ui")]
        public UIBase UIBase { get; set; }

        #endregion
    }
}
