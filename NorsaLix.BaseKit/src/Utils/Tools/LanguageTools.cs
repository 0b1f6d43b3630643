using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Utils.Tools
{
    public static class LanguageTools
    {
        /// <summary>
        /// A name may come as a JSON object of translations, e.g. {"en":"Trucks","de":"LKW"}; the
        /// text of the preferred language is returned (see Language.GetPreferredLanguageForDict).
        /// Any other text, or JSON that is not such an object, is returned as it is.
        /// </summary>
        public static string TranslateStringFromJSON(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("{"))
            {
                return text;
            }

            Dictionary<string, string> translations;
            try
            {
                translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
            }
            catch (JsonException)
            {
                return text;
            }

            if (translations == null || translations.Count == 0)
            {
                return text;
            }

            var languages = translations.Keys.ToDictionary(key => key, key => new Dictionary<string, string>());
            string language = Language.Language.GetPreferredLanguageForDict(languages);
            return language != null && translations.TryGetValue(language, out string translated) ? translated : text;
        }
    }
}
