/*
 * Describes an image container whose image URL is read back through the inherited language
 * service, together with an i18n translation table. It also holds a list of conditions, each
 * pairing a URL with an integer min/max range, plus a condition-origin string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class ImageContainer : ContainerDataAware
    {
        /// <summary>
        /// Holds the raw value given to Url; Url reads it only through the language service.
        /// </summary>
        private string _imageval = string.Empty;
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public override Size DefaultSize {
            get {
                return DefaultSizes.Image;
            }
        }

        /// <summary>
        /// Newtonsoft reads this getter when serializing, so img is written as the language-service
        /// result rather than the raw stored string.
        /// </summary>
        [JsonProperty("img")]
        public string Url {
            get {
                return _languageService.GetText("img",_imageval, I18nText);
            }
            set {
                _imageval = value;
            }
        }

        [JsonProperty("conditions")]
        public List<ImageCondidion> Condition { get; set; }

        [JsonProperty("condition-origin")]
        public string ConditionOrigin { get; set; }

    }

    /// <summary>
    /// One alternative image, bound to an integer range given by min and max.
    /// </summary>
    public class ImageCondidion
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("max")]
        public int MaxValue { get; set; }

        [JsonProperty("min")]
        public int MinValue { get; set; }

    }
}
