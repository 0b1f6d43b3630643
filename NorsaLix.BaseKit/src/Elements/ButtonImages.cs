/*
 * Holds the default, pressed and disabled button images. Each is stored raw when set and resolved
 * on every get through the shared language service, using this object's i18n table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class ButtonImages
    {
        /// <summary>
        /// Taken from Language.Instance when the object is built. Every image getter calls it, so
        /// it must not be null when an image is read.
        /// </summary>
        protected Language.Language _languageService;

        private string _button_defaultVal = string.Empty;
        private string _button_pressedVal = string.Empty;
        private string _button_disabledVal = string.Empty;


        public ButtonImages()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("img-default")]
        public string Default { get => _languageService.GetText("img-default", _button_defaultVal, I18nText, false);  set => _button_defaultVal = value; }
        [JsonProperty("img-pressed")]
        public string Pressed { get => _languageService.GetText("img-pressed", _button_pressedVal, I18nText, false);  set => _button_pressedVal = value; }
        [JsonProperty("img-disabled")]
        public string Disabled { get => _languageService.GetText("img-disabled", _button_disabledVal, I18nText, false);  set => _button_disabledVal = value; }
        /// <summary>
        /// Empty by default, so GetText always receives a table unless the JSON sets i18n to null.
        /// </summary>
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}
