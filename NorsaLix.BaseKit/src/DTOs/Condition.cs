/*
 * Json.NET model of a condition made of two operand strings, an operator string and a screen id,
 * all kept as raw strings with no parsing or checks in this type.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Condition
    {
        #region Public Properties

        [JsonProperty("value1")]
        public string Value1 { get; set; }
        [JsonProperty("operator")]
        public string Operator { get; set; }
        [JsonProperty("value2")]
        public string Value2 { get; set; }
        [JsonProperty("screen-id")]
        public string ScreenId { get; set; }

        #endregion
    }
}
