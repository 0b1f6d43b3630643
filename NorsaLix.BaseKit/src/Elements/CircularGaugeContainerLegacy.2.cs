using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Circular gauge container.
    /// </summary>
    public class CircularGaugeContainerLegacy : ContainerDataAware
    {
        /// <summary>
        /// To overload default size of the container
        /// </summary>
        /// <value>The size of the default.</value>
        public override Size DefaultSize
        {
            // The gauge always reports the circular gauge default size regardless of
            // configuration.
            get
            {
                return DefaultSizes.CircularGauge;
            }
        }
        /// <summary>
        /// Gets or sets the minimum of the gauge (the lowest value at which the gauge still renders).
        /// </summary>
        /// <value>The minimum.</value>
        [JsonProperty("min")]
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum of the gauge (the highest value at which the gauge still renders).
        /// </summary>
        /// <value>The max.</value>
        [JsonProperty("max")]
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets the threshold of the gauge (the value at which the gauge changes its color from the base color to the high color).
        /// </summary>
        /// <value>The threshold.</value>
        [JsonProperty("threshold")]
        public double? Threshold { get; set; }

        /// <summary>
        /// Gets or sets the color of the base.
        /// </summary>
        /// <value>The color of the base.</value>
        [JsonProperty("kpi-base-color")]
        public string BaseColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the high.
        /// </summary>
        /// <value>The color of the high.</value>
        [JsonProperty("kpi-high-color")]
        public string HighColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the element.
        /// </summary>
        /// <value>The color of the the circular gauge pointer and range.</value>
        [JsonProperty("element-color")]
        public string ElementColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        [JsonProperty("border-color")]
        public string BorderColor { get; set; }
    }
}
