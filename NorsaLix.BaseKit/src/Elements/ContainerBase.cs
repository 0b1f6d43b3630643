/*
 * Base for JSON-bound containers, carrying the "id" and "name" keys and giving subclasses the
 * shared language service instance, taken once in the constructor.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ContainerBase
    {
        protected Language.Language _languageService;

        public ContainerBase()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
