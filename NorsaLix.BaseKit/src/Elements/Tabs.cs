/*
 * One tab's appearance from JSON: height, colors, name, images, position, image aspect and font
 * settings.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    public class Tabs
    {
        /// <summary>
        /// Reads DefaultSizes.TabButton.Height once per instance. The JSON key y overrides it,
        /// which is the same key Size uses for height.
        /// </summary>
        [JsonProperty("y")]
        public double Height { get; set; } = DefaultSizes.TabButton.Height;

        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("images")]
        public TabButtonImages Images { get; set; }

        [JsonProperty("rel-pos")]
        public RelativePosition RelativePosition { get; set; }

        [JsonProperty("image-aspect")]
        public Aspect ImageAspect { get; set; }

        [JsonProperty("text-color")]
        public string TextColor { get; set; }
        [JsonProperty("font-size")]
        public int FontSize { get; set; }
        [JsonProperty("font-family")]
        public string FontFamily { get; set; }

        public Tabs()
        {
            // Center is the default; a rel-pos value in the JSON replaces it.
            RelativePosition = RelativePosition.Center;
        }
    }
}
