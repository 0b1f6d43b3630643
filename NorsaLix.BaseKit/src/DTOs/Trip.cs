/*
 * Json.NET model of one trip: an id, start and stop Locations, a float mileage, a duration string
 * and an array of driving events.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Trip
    {
        #region Public Properties

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("start")]
        public Location StartLocation { get; set; }
        [JsonProperty("stop")]
        public Location EndLocation { get; set; }
        /// <summary>
        /// The JSON key is spelt milage, and renaming it stops the value from binding.
        /// </summary>
        [JsonProperty("milage")]
        public float MilageInM { get; set; }
        [JsonProperty("duration")]
        public string Duration { get; set; }
        [JsonProperty("events")]
        public DrivingEventType[] Events { get; set; }

        #endregion
    }
}
