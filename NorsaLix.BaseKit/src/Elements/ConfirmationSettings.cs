/*
 * Holds the texts of a confirmation prompt read from JSON: an info text, a confirm text and a
 * cancel text, with an optional per-language table under "i18n". Each setter only stores the raw
 * value. Each getter passes its JSON key, the stored value and I18nText to the shared language
 * service and returns that call's result, so what is read back need not equal what was set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class ConfirmationSettings
    {
        protected Language.Language _languageService;
        private string _infoText = string.Empty;
        private string _confirmationText = string.Empty;
        private string _cancelText = string.Empty;

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } =
            new Dictionary<string, Dictionary<string, string>>();

        public ConfirmationSettings()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("info-text")]
        public string InformationText
        {
            // All three getters here pass false as a fourth argument to GetText, unlike the other
            // element classes, which call it with three arguments.
            get => _languageService.GetText("info-text", _infoText, I18nText, false);
            set => _infoText = value;
        }

        [JsonProperty("confirm-text")]
        public string ConfirmationText
        {
            get => _languageService.GetText("confirm-text", _confirmationText, I18nText, false);
            set => _confirmationText = value;
        }

       

        [JsonProperty("cancel-text")]
        public string CancelText
        {
            get => _languageService.GetText("cancel-text", _cancelText, I18nText, false);
            set => _cancelText = value;
        }
    }
}
