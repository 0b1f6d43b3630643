/*
 * Describes a background image by URL and display mode. The constructor sets CenterNarrow, the
 * first enum member, so that mode applies when the JSON gives none.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class BackgroundPictureInfo
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("mode")]
        public BackgroundPictureMode Mode { get; set; }
        public BackgroundPictureInfo()
        {
            Mode = BackgroundPictureMode.CenterNarrow;
        }
        public enum BackgroundPictureMode
        {
            CenterNarrow,
            CenterFar,
            Stretch,
            Repeat
        }
    }
}
