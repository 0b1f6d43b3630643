/*
 * Json.NET model holding one StartScreen object read from the ssus key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class StartUp
    {

        #region Public Properties

        [JsonProperty("ssus")]
        public StartScreen StartScreen { get; set; }

        #endregion
    }
}
