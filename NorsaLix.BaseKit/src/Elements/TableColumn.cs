/*
 * One table column from JSON: an id, a color, and a title that is resolved per language through
 * the shared Language instance and the column's own I18nText table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements
{
    public class TableColumn
    {
        protected Language.Language _languageService;
        private string _title = string.Empty;

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public TableColumn()
        {
            this._languageService = Language.Language.Instance;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title
        {
            // GetText looks up the key title in I18nText, and the stored title is passed along
            // with it.
            get { return this._languageService.GetText("title", this._title, this.I18nText); }
            set { this._title = value; }
        }

        [JsonProperty("color")]
        public string Color { get; set; }
    }

}
