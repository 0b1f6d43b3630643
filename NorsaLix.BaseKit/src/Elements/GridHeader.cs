/*
 * Header settings for a grid, written by Newtonsoft.Json under the keys show, background-color and
 * text-color.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class GridHeader
    {
        [JsonProperty("show")]
        public bool ShowHeader { get; set; }

        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("text-color")]
        public string TextColor { get; set; }
    }
}
