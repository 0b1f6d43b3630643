/*
 * Adds an active-state image to ButtonImages. It is resolved by GetText under the key img-active,
 * using the inherited I18nText table and language service.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TabButtonImages : ButtonImages
    {
        private string _button_activeVal = string.Empty;

        [JsonProperty("img-active")]
        public string Active
        {
            get { return this._languageService.GetText("img-active", this._button_activeVal, this.I18nText); }
            set { this._button_activeVal = value; }
        }
    }
}
