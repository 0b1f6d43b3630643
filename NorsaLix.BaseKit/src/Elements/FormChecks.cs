/*
 * Validation rules for a form field read from JSON: an enabled flag, a message, four boolean
 * checks and an optional client data config. Message is resolved through the language service with
 * its own I18nText table, so reading it returns the service's result rather than the stored value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class FormChecks
    {
        protected Language.Language _languageService;

        public FormChecks()
        {
            _languageService = Language.Language.Instance;
        }


        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get; set; }

        private string _message = string.Empty;

        [JsonProperty("message")]
        public string Message
        {
            get => _languageService.GetText("message", _message, I18nText);
            set => _message = value;
        }

        [JsonProperty("nonempty", NullValueHandling = NullValueHandling.Ignore)]
        public bool Nonempty { get; set; }

        [JsonProperty("notzero", NullValueHandling = NullValueHandling.Ignore)]
        public bool Notzero { get; set; }

        [JsonProperty("notdefault", NullValueHandling = NullValueHandling.Ignore)]
        public bool Notdefault { get; set; }

        [JsonProperty("toggle-state",  NullValueHandling = NullValueHandling.Ignore)]
        public bool ToggleState { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null value here is left out when serializing, and a
        /// null in incoming JSON leaves the property unchanged.
        /// </summary>
        [JsonProperty("must-contain-any",  NullValueHandling = NullValueHandling.Ignore)]
        public ClientDataConfig MustContainAny { get; set; }


        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}
