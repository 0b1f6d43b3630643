/*
 * Timer display built on TextDataContainer, adding a format string, a direction string, an offset
 * and an update rate.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TimerContainer : TextDataContainer
    {
        public override Size DefaultSize { get { return DefaultSizes.DeviceContainer; } }

        [JsonProperty("format")]
        public string DateFormat { get; set; }

        [JsonProperty("direction")]
        public string Direction { get; set; }

        /// <summary>
        /// Ignore makes Json.NET skip a JSON null here and on UpdateRate. Offset then stays 0, and
        /// UpdateRate keeps its default of 1.
        /// </summary>
        [JsonProperty("offset", NullValueHandling = NullValueHandling.Ignore)]
        public long Offset { get; set; }

        [JsonProperty("update-rate", NullValueHandling = NullValueHandling.Ignore)]
        public int UpdateRate { get; set; } = 1;


        public TimerContainer() { }

        public enum COUNT_DIRECTION
        {
            ASC,
            DESC
        };
    }
}
