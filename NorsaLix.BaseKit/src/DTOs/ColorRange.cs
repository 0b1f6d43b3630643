/*
 * Json.NET model pairing an integer colour value with integer min and max bounds; each of the
 * three stays 0 when its key is missing.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ColorRange
    {
        #region Public Properties

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("color")]
        public int Color { get; set; }

        #endregion
    }
}
