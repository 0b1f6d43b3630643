/*
 * A text label with a relative position. Its text is resolved through the shared Language instance
 * using the label's own I18nText table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class TextInfo
    {
        protected NorsaLix.BaseKit.Language.Language _languageService;
        private string _textval = string.Empty;
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public TextInfo()
        {
            this._languageService = Language.Language.Instance;
        }

        [JsonProperty("text")]
        public string Text
        {
            // Returns GetText's result for the key text, given the stored value and I18nText.
            // Setting only replaces the stored value.
            get { return this._languageService.GetText("text", this._textval, this.I18nText); }
            set { this._textval = value; }
        }

        [JsonProperty("rel-pos")]
        public RelativePosition RelativePosition { get; set; }
    }
}
