/*
 * A measurement with an id and a name, where the name is localized through the shared language
 * instance and its i18n table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class Measurement
    {
        protected Language.Language _languageService;
        private string _nameValue = string.Empty;
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public Measurement(){
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name
        {
            // Falls back to the raw name when the language service returns null or empty. For
            // example, with raw "Temp" and no usable translation, "Temp" is returned.
            get
            {
                string name = _nameValue;
                var localizedName = _languageService.GetText("name", _nameValue, I18nText);
                if (!string.IsNullOrEmpty(localizedName))
                {
                    name = localizedName;
                }
                return name;
            }
            set
            {
                _nameValue = value;
            }
        }

    }
}
