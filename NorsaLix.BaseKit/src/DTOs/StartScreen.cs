/*
 * Json.NET model of a start screen: an instruction string, a multiple-items flag and an array of
 * Condition entries from the conditions key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class StartScreen
    {
        #region Public Properties

        [JsonProperty("instruction")]
        public string InstructionItem { get; set; }

        [JsonProperty("multiple-items")]
        public bool MultipleItems { get; set; }

        [JsonProperty("conditions")]
        public Condition[] Conditions { get; set; }

        #endregion
    }
}
