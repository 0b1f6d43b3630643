/*
 * Appearance and behaviour of a search box: colours, opacity, visibility, a QR-code toggle and a
 * localized placeholder. The language instance is captured in the constructor and consulted on
 * each Placeholder read.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class SearchBox
    {
        protected Language.Language _languageService;
        private string _placeholderVal = string.Empty;
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public SearchBox()
        {
            _languageService = Language.Language.Instance;
        }
        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("text-color")]
        public string TextColor { get; set; }

        /// <summary>
        /// The getter passes the key placeholder, the raw value and I18nText to the language
        /// service, so it may return text other than what was set.
        /// </summary>
        [JsonProperty("placeholder")]
        public string Placeholder {
            get {
                return _languageService.GetText("placeholder", _placeholderVal, I18nText);
            }
            set {
                _placeholderVal = value;
            }
        }

        [JsonProperty("opacity")]
        public double Opacity { get; set; }

        /// <summary>
        /// The setter is internal, so code outside this assembly cannot change it; Newtonsoft still
        /// fills it from show because the property carries JsonProperty.
        /// </summary>
        [JsonProperty("show")]
        public bool Show { get; internal set; }

        [JsonProperty("show-qrcode")]
        public bool ShowQrCode { get; set; }
    }
}
