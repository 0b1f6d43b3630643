/*
 * Extends the text data container with date format, time format, update interval and initial value
 * from JSON; all four are kept as plain strings and none is parsed or checked here.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DatetimeContainer: TextDataContainer
    {
        [JsonProperty("dateformat")]
        public string DateFormat { get; set;}
        [JsonProperty("timeformat")]
        public string TimeFormat { get; set; }
        [JsonProperty("update-interval")]
        public string UpdateInterval { get; set; }
        [JsonProperty("initial-value")]
        public string InitialValue { get; set; }
    }
}
