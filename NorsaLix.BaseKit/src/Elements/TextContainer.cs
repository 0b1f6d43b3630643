/*
 * Static text element. Text is resolved through the inherited language service with this class's
 * I18nText table, while bold, italic, email and the two alignment settings pass through from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    public class TextContainer : ViewContainer
    {
        private string _textval = string.Empty;
        /// <summary>
        /// Both alignments default to the Xamarin.Forms value Center when the JSON has no alignment
        /// keys.
        /// </summary>
        private TextAlignment textAlignmentX = TextAlignment.Center;
        private TextAlignment textAlignmentY = TextAlignment.Center;
        public override Size DefaultSize { get { return DefaultSizes.Text; } }

        [JsonProperty("text")]
        public string Text
        {
            // _languageService is not declared here, so it comes from ViewContainer. The key text
            // and the stored value are handed to GetText.
            get { return _languageService.GetText("text", this._textval, this.I18nText); }
            set { this._textval = value; }
        }

        [JsonProperty("bold")]
        public bool IsBold { get; set; }

        [JsonProperty("italic")]
        public bool IsItalic { get; set; }

        [JsonProperty("email")]
        public bool IsEmail { get; set; }

        [JsonProperty("text-alignment-x")]
        public TextAlignment TextAlignmentX
        {
            get { return textAlignmentX; }
            set { textAlignmentX = value; }
        }

        [JsonProperty("text-alignment-y")]
        public TextAlignment TextAlignmentY
        {
            get { return textAlignmentY; }
            set { textAlignmentY = value; }
        }

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}
