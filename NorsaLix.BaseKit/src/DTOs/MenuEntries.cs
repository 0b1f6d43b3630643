/*
 * Main menu that adds a list of links. Each LinkEntry maps the JSON key "string" to its text,
 * "ref" to its target and "bold" to IsBold.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class LinkEntry
    {
        [JsonProperty("string")]
        public string Text { get; set; }

        [JsonProperty("ref")]
        public string Link { get; set; }

        [JsonProperty("bold")]
        public bool IsBold { get; set; }
    }

    public class MainMenu : AbstractMenu
    {
        [JsonProperty("links")]
        public List<LinkEntry> Links { get; set; }
    }
}
