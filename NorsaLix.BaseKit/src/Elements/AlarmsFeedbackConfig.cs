/*
 * Holds alarm feedback settings from JSON. The pending image and text are stored raw when set. On
 * every read they are resolved through the shared language service with this object's own i18n
 * table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class AlarmsFeedbackConfig
    {
        protected Language.Language _languageService;
        private string _alarmSyncImageVal = string.Empty;
        private string _alarmSyncTextVal = string.Empty;

        public AlarmsFeedbackConfig()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("enable-feedback")]
        public bool EnableFeedback { get; set; }

        /// <summary>
        /// The getter passes the key alarm-pending-img, the stored raw value and I18nText to
        /// GetText. The setter only stores the raw value.
        /// </summary>
        [JsonProperty("alarm-pending-img")]
        public string AlarmPendingImage { get => _languageService.GetText("alarm-pending-img", _alarmSyncImageVal, I18nText, false);  set => _alarmSyncImageVal = value; }

        [JsonProperty("alarm-img-animation")]
        public bool AlarmImageAnimation { get; set; }

        [JsonProperty("alarm-pending-text")]
        public string AlarmPendingText { get => _languageService.GetText("alarm-pending-text", _alarmSyncTextVal, I18nText, false);  set => _alarmSyncTextVal = value; }

        /// <summary>
        /// Defaults to 5 when the JSON has no storage-duration key.
        /// </summary>
        [JsonProperty("storage-duration")]
        public int StorageDuration { get; set; } = 5;

        /// <summary>
        /// Starts as an empty table, so the getters hand GetText a table even when the JSON has no
        /// i18n entry.
        /// </summary>
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }
}
