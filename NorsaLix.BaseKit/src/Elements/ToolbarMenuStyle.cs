/*
 * Colors and border size for a toolbar menu, seeded from DefaultColors and DefaultSizes in the
 * constructor.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ToolbarMenuStyle
    {
        [JsonProperty("background-color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("text-color")]
        public string TextColor { get; set; }

        [JsonProperty("border-color")]
        public string BorderColor { get; set; }

        [JsonProperty("border-size")]
        public double BorderSize { get; set; }

        /// <summary>
        /// These defaults are set before Json.NET fills properties. Keys present in the JSON
        /// overwrite them, and absent ones keep them.
        /// </summary>
        public ToolbarMenuStyle()
        {
            BackgroundColor = DefaultColors.MenuBackground;
            TextColor = DefaultColors.MenuText;
            BorderColor = DefaultColors.MenuBorder;
            BorderSize = DefaultSizes.ContextMenuBorderSize;
        }
    }
}
