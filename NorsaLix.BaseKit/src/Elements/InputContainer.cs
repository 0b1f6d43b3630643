/*
 * Describes an input field whose type-specific rules live in an InputDataType. The JsonIgnore
 * properties read through DataType and fall back when it is missing. The rating star URLs prefer
 * DataType's values over the container's own keys. DefaultValue, AllowScanner and IsScannerEnabled
 * return empty or false when DataType is null. Placeholder is resolved through the inherited
 * language service using the i18n table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class InputContainer : ContainerDataAware
    {
        private string _placeholder = string.Empty;
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Gives DataType a default instance, so the getters below have a source even when the JSON
        /// lacks datatype. An explicit null in the JSON can still replace it, which is why each
        /// getter checks for null.
        /// </summary>
        public InputContainer()
        {
            DataType = new InputDataType();
        }

        public override Size DefaultSize {
            get {
                return DefaultSizes.Input;
            }
        }

        [JsonProperty("readonly")]
        public bool IsReadOnly { get; set; }

        [JsonProperty("datatype")]
        public InputDataType DataType { get; set; }

        /// <summary>
        /// The getter never returns _placeholder directly; it passes the key placeholder, the raw
        /// value and I18nText to the language service.
        /// </summary>
        [JsonProperty("placeholder")]
        public string Placeholder {
            get {
                return _languageService.GetText("placeholder", _placeholder, I18nText);
            }
            set
            {
                _placeholder = value;
            }
        }

        [JsonProperty("image-url-rating-outline")]
        public string ImageUrlRatingStarOutline { get; set; }

        [JsonProperty("image-url-rating-selected")]
        public string ImageUrlRatingStarSelected { get; set; }

    [JsonProperty("element-color")]
    public string ElementBackgroundColor { get; set; }

    /// <summary>
    /// Prefers the data type's outline URL. For example, if DataType exists but its outline is
    /// null, the container-level image-url-rating-outline is returned, which may itself be null.
    /// </summary>
    [JsonIgnore]
        public string StarOutline
        {
            get
            {
                if (DataType != null && DataType.ImageUrlRatingStarOutline != null) {
                    return DataType.ImageUrlRatingStarOutline;
                }

                return ImageUrlRatingStarOutline;
            }
        }

        /// <summary>
        /// Same precedence as StarOutline, applied to the selected-star image.
        /// </summary>
        [JsonIgnore]
        public string StarSelected
        {
            get
            {
                if (DataType != null && DataType.ImageUrlRatingStarSelected != null)
                {
                    return DataType.ImageUrlRatingStarSelected;
                }

                return ImageUrlRatingStarSelected;
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when DataType is missing. With a DataType
        /// present, its DefaultValue may still be null.
        /// </summary>
        [JsonIgnore]
        public string DefaultValue
        {
            get
            {
                if (DataType == null)
                {
                    return string.Empty;
                }

                return DataType.DefaultValue;
            }
        }

        /// <summary>
        /// Whether the input type supports scanning at all, decided by InputDataType.AllowScanner
        /// from the type name.
        /// </summary>
        [JsonIgnore]
        public bool AllowScanner
        {
            get
            {
                if (DataType == null)
                {
                    return false;
                }

                return DataType.AllowScanner;
            }
        }

        /// <summary>
        /// The qr flag defaults to true inside InputDataType, but this property reports false when
        /// there is no DataType.
        /// </summary>
        [JsonIgnore]
        public bool IsScannerEnabled
        {
            get {
                if (DataType == null) {
                    return false;
                }

                return DataType.IsScannerEnabled;
            }
        }


    }
}
