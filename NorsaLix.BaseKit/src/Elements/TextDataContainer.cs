/*
 * Data-bound text display that extends ContainerDataAware with bold, italic, centered-by-default
 * alignment, a text type string and a decimal-place limit. Its default size is DefaultSizes.Text.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    public class TextDataContainer : ContainerDataAware
    {
        private TextAlignment textAlignmentX = TextAlignment.Center;
        private TextAlignment textAlignmentY = TextAlignment.Center;
        public override Size DefaultSize { get { return DefaultSizes.Text; } }

        [JsonProperty("bold")]
        public bool IsBold { get; set; }

        [JsonProperty("italic")]
        public bool IsItalic { get; set; }

        [JsonProperty("text-alignment-x")]
        public TextAlignment TextAlignmentX
        {
            get { return textAlignmentX; }
            set { textAlignmentX = value; }
        }

        /// <summary>
        /// Free-form string; no values are checked here.
        /// </summary>
        [JsonProperty("texttype")]
        public string TextType { get; set; }

        /// <summary>
        /// Defaults to -1, not 0, when max-decimal-places is missing from the JSON.
        /// </summary>
        [JsonProperty("max-decimal-places")]
        public int MaxDecimalPlaces { get; set; } = -1;

        [JsonProperty("text-alignment-y")]
        public TextAlignment TextAlignmentY
        {
            get { return textAlignmentY; }
            set { textAlignmentY = value; }
        }

    }
}
