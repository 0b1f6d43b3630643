/*
 * Json.NET model holding one integer duration; a missing duration key leaves it at 0.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BackgroundSenderConfig
    {
        #region Public Properties

        [JsonProperty("duration")]
        public int Duration { get; set; }

        #endregion
    }
}
