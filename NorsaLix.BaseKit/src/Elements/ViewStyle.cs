/*
 * The basic look of a view read from JSON: a branded flag, background color, text color, font size
 * and font family.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ViewStyle
    {
        [JsonProperty("branded")]
        public bool Branded{ get; set; }

        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Read from "text-color" even though the property is named ContextColor.
        /// </summary>
        [JsonProperty("text-color")]
        public string ContextColor { get; set; }

        [JsonProperty("font-size")]
        public int FontSize { get; set; }

        [JsonProperty("font-family")]
        public string FontFamily { get; set; }
    }
}
