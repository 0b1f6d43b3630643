using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// A data-aware button that can run actions when pressed.
    /// </summary>
    public class ButtonContainer : ContainerDataAware, IBackgroundColorAware
    {
        public override Size DefaultSize => DefaultSizes.Button;
        /// <summary>
        /// This parameter provides the optional reference to needed target resources. Use
        /// e.g. for URLs.
        /// </summary>
        [JsonProperty("link")]
        public string Link { get; set; }
        /// <summary>
        /// The images to be used as background of the button.
        /// </summary>
        [JsonProperty("images")]
        public ButtonImages Images { get; set; }

        /// <summary>
        /// Buttons are enabled unless JSON says otherwise. A JSON null leaves the value true.
        /// </summary>
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get; set; } = true;

        [JsonProperty("text-info")]
        public TextInfo TextInfo { get; set; }
        [JsonProperty("actions_on_pressed")]
        public List<Dictionary<string, string>> ActionsOnButtonPressed { get; set; }

        [JsonProperty("style")]
        public ButtonStyle Style { get; set; }
        [JsonProperty("button-color-pressed")]
        public string ButtonColorPressed { get; set; }


        /// <summary>
        /// Preset to centered text so TextInfo is non-null when "text-info" is absent.
        /// </summary>
        public ButtonContainer()
        {
            TextInfo = new TextInfo
            {
                RelativePosition = RelativePosition.Center
            };
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool UseDefaultHandling()
        {
            return false;
        }
    }
}
