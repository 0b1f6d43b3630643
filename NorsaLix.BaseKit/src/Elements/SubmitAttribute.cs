/*
 * Describes a submit button's label, colors, font, position, background image and size for JSON
 * serialization through Newtonsoft. Label and BackgroundImage return their stored text passed
 * through the shared Language instance together with the I18nText map. Size falls back to
 * DefaultSize until one is assigned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class SubmitAttribute
    {
        private string _labelVal = string.Empty;
        private string _backgroundImageVal = string.Empty;

        /// <summary>
        /// Taken from Language.Instance in the constructor; the Label and BackgroundImage getters
        /// call it on every read.
        /// </summary>
        protected Language.Language _languageService;
        [JsonIgnore]
        public Size DefaultSize { get; } = DefaultSizes.Button;

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public SubmitAttribute()
        {
            this._languageService = Language.Language.Instance;
        }

        [JsonProperty("label")]
        public string Label
        {
            get { return this._languageService.GetText("label", this._labelVal, this.I18nText); }
            set { this._labelVal = value; }
        }

        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }
        [JsonProperty("font-family")]
        public string FontFamily { get; set; }
        [JsonProperty("font-size")]
        public int FontSize { get; set; }
        [JsonProperty("text-color")]
        public string TextColor { get; set; }

        [JsonProperty("rel-pos")]
        public RelativePosition RelativePosition { get; set; }

        [JsonProperty("background-image")]
        public string BackgroundImage
        {
            get { return this._languageService.GetText("background-image", this._backgroundImageVal, this.I18nText); }
            set { this._backgroundImageVal = value; }
        }


        private Size size;
        /// <summary>
        /// Replace makes the deserializer build a new Size and hand it to the setter, rather than
        /// filling in the object the getter returns, which before assignment is DefaultSize.
        /// </summary>
        [JsonProperty("size", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Size Size
        {
            get
            {
                if (size == null)
                    return DefaultSize;
                return size;
            }
            set
            {
                // Copies the incoming size with its absolute flag, negative values becoming 0; a
                // null value throws here.
                size = new Size(value);
            }
        }
    }
}
