/*
 * Map point of interest that adds a long time value under the time key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapEvent : MapPOI
    {
        [JsonProperty("time")]
        public long Time { get; set; }
    }
}
