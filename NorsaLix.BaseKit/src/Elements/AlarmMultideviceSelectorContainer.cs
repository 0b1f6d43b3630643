/*
 * Holds JSON settings for an alarm selector view: a label, click type, datasource and feature to
 * read, a key and the alarm feedback settings.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class AlarmMultideviceSelectorContainer : ViewContainer
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Created up front, so feedback settings can be read without a null check when the JSON
        /// leaves them out.
        /// </summary>
        [JsonProperty("alarm-feedback-config")]
        public AlarmsFeedbackConfig AlarmFeedbackConfig { get; set; } = new AlarmsFeedbackConfig();

        [JsonProperty("clickable-type")]
        public ClickableType ClickableType { get; set; }

        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }
        [JsonProperty("feature-id")]
        public int FeatureId { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }

        public override Size DefaultSize => DefaultSizes.SelectorContainer;
    }
}
