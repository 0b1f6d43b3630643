/*
 * Colors, font and border size of a context menu, filled from DefaultColors and DefaultSizes when
 * an instance is constructed.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ContextMenuStyle
    {
        [JsonProperty("background-color")]
        public string BackgroundColor { get; }

        [JsonProperty("layout-background-color")]
        public string LayoutBackgroundColor { get; }

        [JsonProperty("text-color")]
        public string TextColor { get; }

        [JsonProperty("font-family")]
        public string FontFamily { get; set; }

        [JsonProperty("border-color")]
        public string BorderColor { get; }

        [JsonProperty("border-size")]
        public double BorderSize { get; set; }


        /// <summary>
        /// Background and layout background both start from DefaultColors.MenuBackground. Four of
        /// the six properties have no setter, so they keep these constructor values, and only
        /// FontFamily and BorderSize can be reassigned later.
        /// </summary>
        public ContextMenuStyle()
        {
            BackgroundColor = DefaultColors.MenuBackground;
            TextColor = DefaultColors.MenuText;
            BorderColor = DefaultColors.MenuBorder;
            BorderSize = DefaultSizes.ContextMenuBorderSize;
            LayoutBackgroundColor = DefaultColors.MenuBackground;
            FontFamily = "Arial";
        }
    }
}
