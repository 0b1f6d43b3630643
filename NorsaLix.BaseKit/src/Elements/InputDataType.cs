/*
 * Holds the type-specific settings for an input: its type name, character and decimal limits,
 * min/max bounds stored as strings, date and time bounds, a location display mode, a default
 * value, rating star images and a qr scanner flag. AllowScanner is computed, not read from JSON.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
	public class InputDataType
    {
        [JsonProperty("name")]
		public InputDataTypeName TypeName { get; set; }

		[JsonProperty("maxchar")]
		public int MaxCharacters { get; set; }

		/// <summary>
		/// Stays -1 when the JSON omits max-decimal-places.
		/// </summary>
		[JsonProperty("max-decimal-places")]
		public int MaxDecimalPlaces { get; set; } = -1;

		[JsonProperty("min")]
		public string Min { get; set; }

		[JsonProperty("max")]
		public string Max { get; set; }

        [JsonProperty("min-date")]
        public string MinDate { get; set; }

        [JsonProperty("max-date")]
        public string MaxDate { get; set; }

        [JsonProperty("min-time")]
        public string MinTime { get; set; }

        [JsonProperty("max-time")]
        public string MaxTime { get; set; }

		/// <summary>
		/// Stays "coordinates" unless the JSON supplies another mode.
		/// </summary>
		[JsonProperty("location-display-mode")]
		public string LocationDisplayMode { get; set; } = "coordinates";

		[JsonProperty("default")]
		public string DefaultValue { get; set; }

		[JsonProperty("image-url-rating-outline")]
		public string ImageUrlRatingStarOutline { get; set; }

		[JsonProperty("image-url-rating-selected")]
		public string ImageUrlRatingStarSelected { get; set; }

        /// <summary>
        /// Starts true, so scanning stays on unless the JSON sets qr to false.
        /// </summary>
        private bool isScannerEnabled = true;

        [JsonProperty("qr")]
        public bool IsScannerEnabled {
            get {
                return isScannerEnabled;
            }

            set {
                isScannerEnabled = value;
            }
        }

        /// <summary>
        /// True only for Text, Number and DeviceName. For example, a Date input yields false
        /// whatever qr says.
        /// </summary>
        public bool AllowScanner
        {
            get
            {
                return TypeName == InputDataTypeName.Text || TypeName == InputDataTypeName.Number || TypeName == InputDataTypeName.DeviceName;
            }
        }

        /// <summary>
        /// Members take integer values by position from 0 (Location = 0 through Rating = 7).
        /// Numeric JSON values map by this order, so inserting or reordering members changes their
        /// meaning.
        /// </summary>
        public enum InputDataTypeName
        {
			Location,
			DeviceName,
			Text,
			Number,
			Date,
			Time,
			TextArea,
            Rating
		}
	}
}
