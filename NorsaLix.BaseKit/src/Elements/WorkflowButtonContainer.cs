/*
 * Button container configuration for a workflow step, read from JSON. The data type and prefilled
 * value together decide, through two derived flags, whether a text button asks for input or
 * submits a fixed value.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class WorkflowButtonContainer : ButtonContainer
    {

        /// <summary>
        /// Newtonsoft writes enums as numbers unless told otherwise, so reordering these members
        /// changes the numeric values that existing JSON refers to.
        /// </summary>
        public enum WorkflowDataType
        {
            Text,
            Image,
            Signature,
        }

        [JsonProperty("datatype")]
        public WorkflowDataType DataType { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("ignore-position")]
        public bool IgnorePosition { get; set; }

        /// <summary>
        /// True only for Text buttons whose Value is null, empty or whitespace; a Value of "  "
        /// still counts as empty.
        /// </summary>
        [JsonIgnore]
        public bool IsTextButton { get { return DataType == WorkflowDataType.Text && string.IsNullOrWhiteSpace(Value); } }

        /// <summary>
        /// The complement of IsTextButton among Text buttons; for Image and Signature both flags
        /// are false.
        /// </summary>
        [JsonIgnore]
        public bool IsPrefilledButton { get { return DataType == WorkflowDataType.Text && !string.IsNullOrWhiteSpace(Value); } }

        /// <summary>
        /// Starts true, so the scanner stays enabled when the JSON omits "qr".
        /// </summary>
        bool isScannerEnabled = true;

        [JsonProperty("qr")]
		public bool IsScannerEnabled { 
			get { 
				return isScannerEnabled; 
			} 
			set { 
				isScannerEnabled = value; 
			} 
		}

        [JsonProperty("submit-feedback")]
        public string SubmitFeedback { get; set; }

        [JsonProperty("confirmation-settings")]
        public ConfirmationSettings confirmationSettings { get; set; }
    }
}
