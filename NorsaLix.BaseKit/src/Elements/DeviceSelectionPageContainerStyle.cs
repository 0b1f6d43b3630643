/*
 * Adds a checkbox color to the view style, "#000000" unless the JSON gives one.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DeviceSelectionPageContainerStyle:ViewStyle
    {
        [JsonProperty("checkbox-color")]
        public string CheckBoxColor { get; set; } = "#000000";
    }
}
