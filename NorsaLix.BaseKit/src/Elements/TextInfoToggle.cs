/*
 * Text pair for the two states of a toggle, plus a relative position. Each text is resolved
 * through the shared Language instance with one I18nText table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class TextInfoToggle
    {
        protected  NorsaLix.BaseKit.Language.Language _languageService;
        /// <summary>
        /// Both stored texts start empty rather than null.
        /// </summary>
        private string _textOn = string.Empty;
        private string _textOff = string.Empty;

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public TextInfoToggle()
        {
            this._languageService = Language.Language.Instance;
        }

        [JsonProperty("text-on")]
        public string TextOn
        {
            // Uses the key text-on, while TextOff uses text-off. Both share one I18nText table but
            // look up different keys in it.
            get { return this._languageService.GetText("text-on", this._textOn, this.I18nText); }
            set { this._textOn = value; }
        }

        [JsonProperty("text-off")]
        public string TextOff
        {
            get { return this._languageService.GetText("text-off", this._textOff, this.I18nText); }
            set { this._textOff = value; }
        }

        [JsonProperty("rel-pos")]
        public RelativePosition RelativePosition { get; set; }
    }
}
