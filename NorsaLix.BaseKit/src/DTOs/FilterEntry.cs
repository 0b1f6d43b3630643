/*
 * Selectable filter option with id, name and selected state, read from the JSON keys id, name and
 * selected.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class FilterEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("selected")]
        public bool IsSelected { get; set;}
    }
}
