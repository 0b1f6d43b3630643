/*
 * Settings for a linear gauge: label text, a numeric min/max range, an optional threshold, a scale
 * flag, and base, high and element colours. It uses the linear-gauge default size.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class LinearGaugeContainer : ContainerDataAware
    {
        public override Size DefaultSize
        {
            get
            {
                return DefaultSizes.LinearGauge;
            }
        }

		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("min")]
		public double Min { get; set; }

		[JsonProperty("max")]
		public double Max { get; set; }

		/// <summary>
		/// Nullable, so a missing threshold stays null rather than becoming 0.
		/// </summary>
		[JsonProperty("threshold")]
		public Double? Threshold { get; set; }

        [JsonProperty("scale")]
        public bool Scale { get; set; }

		[JsonProperty("kpi-base-color")]
		public string BaseColor { get; set; }

		[JsonProperty("kpi-high-color")]
		public string HighColor { get; set; }

        [JsonProperty("element-color")]
        public string ElementColor { get; set; }

    }
}
