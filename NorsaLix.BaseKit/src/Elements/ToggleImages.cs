/*
 * Four image references for a toggle: on and off, plus gray variants of each. Each is read back
 * through the shared Language instance with the key named in its JSON attribute, all sharing one
 * I18nText table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class ToggleImages
    {
        protected NorsaLix.BaseKit.Language.Language _languageService;
        /// <summary>
        /// All four stored values start empty rather than null.
        /// </summary>
        private string _button_onVal = string.Empty;
        private string _button_offVal = string.Empty;
        private string _button_onGrayVal = string.Empty;
        private string _button_offGrayVal = string.Empty;

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public ToggleImages()
        {
            this._languageService = Language.Language.Instance;
        }

        [JsonProperty("img-on")]
        public string On
        {
            // The getter returns GetText's result for img-on. Setting only changes the stored
            // value, so reads after a set still go through the lookup.
            get { return this._languageService.GetText("img-on", this._button_onVal, this.I18nText); }
            set { this._button_onVal = value; }
        }


        [JsonProperty("img-off")]
        public string Off
        {
            get { return this._languageService.GetText("img-off", this._button_offVal, this.I18nText); }
            set { this._button_offVal = value; }
        }



        [JsonProperty("img-on-gray")]
        public string OnGray
        {
            // The gray variants pass an extra true argument to GetText, which On and Off do not.
            get { return this._languageService.GetText("img-on-gray", this._button_onGrayVal, this.I18nText, true); }
            set { this._button_onGrayVal = value; }
        }


        [JsonProperty("img-off-gray")]
        public string OffGray
        {
            get { return this._languageService.GetText("img-off-gray", this._button_offGrayVal, this.I18nText, true); }
            set { this._button_offGrayVal = value; }
        }



    }
}
