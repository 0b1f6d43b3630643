/*
 * Json.NET model of one driving event: a long timestamp, the Location where it was triggered, a
 * confirmed flag, an integer value and an event id, each mapped to the hyphenated key in its
 * attribute.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EventDetail
    {
        #region Public Properties

        [JsonProperty("timestamp")]
        public long timestamp { get; set; }
        [JsonProperty("driver-event-trigger")]
        public Location driverEventTrigger { get; set; }
        [JsonProperty("confirmed")]
        public bool confirmed { get; set; }
        [JsonProperty("value")]
        public int value { get; set; }
        [JsonProperty("driver-event-Id")]
        public int driverEventId { get; set; }

        #endregion
    }
}
