/*
 * Json.NET model for the actions object, holding only its start-up entry.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Actions
    {
        [JsonProperty("on-start-up")]
        public StartUp StartUp { get; set; }
    }
}
