/*
 * Per-field settings from JSON: enabled and shown flags, a label, a hint, an entry background
 * color and a per-language text table. Label and Hint store the raw value on set. On get, they
 * return the language service's result for their JSON key, the stored value and I18nText.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class FieldDataAttribute
    {
        protected Language.Language _languageService;

        public FieldDataAttribute()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("shown")]
        public bool Shown { get; set; }

        private string _label = string.Empty;

        [JsonProperty("label")]
        public string Label
        {
            get => _languageService.GetText("label", _label, I18nText);
            set => _label = value;
        }

        private string _hint = string.Empty;

        [JsonProperty("hint")]
        public string Hint
        {
            get => _languageService.GetText("hint", _hint, I18nText);
            set => _hint = value;
        }

        /// <summary>
        /// Starts empty so the label and hint getters have a map to pass when the JSON has no
        /// "i18n".
        /// </summary>
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        [JsonProperty("entry-background-color")]
        public string BackgroundColor { get; set; }
    }
}
