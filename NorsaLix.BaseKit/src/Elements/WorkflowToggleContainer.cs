/*
 * Toggle container configuration for a workflow step, adding a key, alarm feedback, position and
 * confirmation settings.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class WorkflowToggleContainer: ToggleContainer
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Pre-created so the property is non-null when the JSON omits the key.
        /// </summary>
        [JsonProperty("alarm-feedback-config")]
        public AlarmsFeedbackConfig AlarmFeedbackConfig { get; set; } = new AlarmsFeedbackConfig();

        [JsonProperty("ignore-position")]
        public bool IgnorePosition { get; set; }

        [JsonProperty("submit-feedback")]
        public string SubmitFeedback { get; set; }

        [JsonProperty("confirmation-settings")]
        public ConfirmationSettings confirmationSettings { get; set; }
    }
}
