using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Elements
{
    public class CircularGaugeContainerLegacy : ContainerDataAware
    {
        public override Size DefaultSize
        {
            get
            {
                return DefaultSizes.CircularGauge;
            }
        }

        [JsonProperty("min", NullValueHandling = NullValueHandling.Ignore)]
        public double Min { get; set; } = 0;

        [JsonProperty("max", NullValueHandling = NullValueHandling.Ignore)]
        public double Max { get; set; } = 100;

        [JsonProperty("threshold", NullValueHandling = NullValueHandling.Ignore)]
        public double? Threshold { get; set; } = null;

        [JsonProperty("text_color", NullValueHandling = NullValueHandling.Ignore)]
        public string TextColor { get; set; }

        [JsonProperty("base_color", NullValueHandling = NullValueHandling.Ignore)]
        public string BaseColor { get; set; }

        [JsonProperty("high_color", NullValueHandling = NullValueHandling.Ignore)]
        public string HighColor { get; set; }
    }
}
