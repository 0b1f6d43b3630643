/*
 * A MapContainer with a header image URL and header background and text colours. It inherits the
 * OnDeserialized step that puts the auto-zoom filter first. HeaderImageUrl starts as an empty
 * string rather than null.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    public class MapShareContainer : MapContainer
    {
        [JsonProperty("header-img-url")]
        public string HeaderImageUrl { get; set; } = "";

        [JsonProperty("header-background-color")]
        public string HeaderBackgroundColor { get; set; }

        [JsonProperty("header-text-color")]
        public string HeaderTextColor { get; set; }


    }
}
