/*
 * Extends the shared view style with a button corner radius, a margin and font attributes read
 * from JSON.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    public class ButtonStyle : ViewStyle
    {
        [JsonProperty("corner-radius")]
        public int CornerRadius { get; set; }
        [JsonProperty("margin")]
        public Margin Margin { get; set; }
        /// <summary>
        /// Read into the Xamarin.Forms FontAttributes enum, such as Bold or Italic.
        /// </summary>
        [JsonProperty("font-attribute")]
        public FontAttributes FontAttribute { get; set; }
    }


    /// <summary>
    /// Holds one horizontal and one vertical margin value.
    /// </summary>
    public class Margin
    {
        [JsonProperty("horizontal")]
        public double Horizontal { get; set; }
        [JsonProperty("vertical")]
        public double Vertical { get; set; }
    }
}
