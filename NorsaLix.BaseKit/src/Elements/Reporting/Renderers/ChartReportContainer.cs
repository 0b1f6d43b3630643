using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    /// <summary>
    /// Shared chart settings for bar and line charts. Axis labels are resolved through the language
    /// service on every read, so the getter can return a translation instead of the stored raw
    /// text.
    /// </summary>
    public class ChartReportContainer : ViewContainer
    {
        /// <summary>
        /// Gets the default size of the element
        /// </summary>
        /// <value>The size of the default.</value>
        public override Size DefaultSize
        {
            get
            {
                return DefaultSizes.Table;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorsaLix.BaseKit.Elements.Reporting.Renderers.ChartReportContainer"/> class.
        /// </summary>
        public ChartReportContainer()
        {
        }

        /// <summary>
        /// Gets or sets the datasource uuid.
        /// </summary>
        /// <value>The datasource uuid.</value>
        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }

        /// <summary>
        /// a list of measurements that belong to the report and not the datasource.
        /// </summary>
        /// <value>The measurements.</value>
        [JsonProperty("measurements")]
        public List<Measurement> Measurements { get; set; }

		/// <summary>
		/// label for the X-axis
		/// </summary>
		private string _xAxisLabelValue = string.Empty;
		/// <summary>
		/// The raw JSON text is only a fallback; the getter looks up the "x-axis-label" entry in
		/// I18nText first. Because of this, reading back the property may not return what was set.
		/// </summary>
		[JsonProperty("x-axis-label")]
        public string XAxisLabel
        {
            get
            {
                return _languageService.GetText("x-axis-label", _xAxisLabelValue, I18nText, false);
            }
            set
            {
                _xAxisLabelValue = value;
            }
        }

		/// <summary>
		/// label for Y-axis
		/// </summary>
		private string _yAxisLabelValue = string.Empty;
		/// <summary>
		/// Resolved like XAxisLabel, but through the "y-axis-label" key in I18nText.
		/// </summary>
		[JsonProperty("y-axis-label")]
        public string YAxisLabel {
            get
            {
                return _languageService.GetText("y-axis-label", _yAxisLabelValue, I18nText, false);
            }
            set
            {
                _yAxisLabelValue = value;
            }
        }




		/// <summary>
		/// The entity columns to select.
		/// </summary>
		/// <value>The entity columns to select.</value>
		[JsonProperty("entity-columns-to-select")]
        public Dictionary<string, string> EntityColumnsToSelect { get; set; }

        /// <summary>
        /// a local timestamp as formatted string, or timestamp 0 for dynamic resolving
        /// </summary>
        /// <value>From time stamp.</value>
        [JsonProperty("from-ts")]
        public string FromTimeStamp { get; set; }



        /// <summary>
        /// A local timestamp as formatted string, or timestamp 0 for dynamic resolving.
        /// </summary>
        /// <value>The last time stamp.</value>
        [JsonProperty("last-ts")]
        public string LastTimeStamp { get; set; }

		/// <summary>
		/// Container identifier of the devices selector container from which to read the selected device identifiers.
		/// </summary>
		[JsonProperty("device-selector-container-id")]
		public string DeviceSelectorContainerId { get; set; }

		/// <summary>
		/// (Optional) The maximum amount of devices to read sensor data for (Does not consider balance)
		/// </summary>
		/// <value>The max devices.</value>
		[JsonProperty("max-devices")]
		public int MaxDevices { get; set; } = 10;

		/// <summary>
		/// (Legacy) The page size for http backend data requests, if 0 no paging will be done
		/// </summary>
		/// <value>The size of the page.</value>
		[JsonProperty("page-size")]
		public int PageSize { get; set; } = 1000;

        /// <summary>
        /// The zoom settings carry no defaults here, so zoom is off and ZoomMode is 0 unless the
        /// JSON sets them.
        /// </summary>
        [JsonProperty("zoom-enabled")]
		public bool ZoomEnabled { get; set; }

        [JsonProperty("zoom-mode")]
		public short ZoomMode { get; set; }


        /// <summary>
        /// Starts as an empty dictionary so the label getters can pass it to the language service
        /// even when the JSON has no "i18n" block.
        /// </summary>
        [JsonProperty("i18n")]
		public Dictionary<string, Dictionary<string,string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string ,string>>();




        // ----------------Axes Properties---------------
        [JsonProperty("x-axis")]
		public XAxisCls XAxis { get; set; } = new XAxisCls();
        /// <summary>
        /// The X axis defaults to a datetime axis in hours, with labels outside the plot and every
        /// second tick labelled (LabelInterval 2).
        /// </summary>
        public class XAxisCls
        {
            /// <summary>
            /// Chart type. Possible values: numeric, datetime.
            /// </summary>
            /// <value>The type of the axis.</value>
            [JsonProperty("type")]
            public string AxisType { get; set; } = "datetime";

            /// <summary>
            /// Gets or sets the interval type.
            /// </summary>
            /// <value>The type of the interval.</value>
            [JsonProperty("interval-type")]
            public string IntervalType { get; set; } = "hours";

            /// <summary>
            /// Customize the space between ticks.
            /// </summary>
            /// <value>The tick interval.</value>
            [JsonProperty("tick-interval")]
            public int TickInterval { get; set; }

			/// <summary>
			/// Defaults to 2, unlike the Y axis, where a missing value leaves 0.
			/// </summary>
			[JsonProperty("label-interval")]
            public int LabelInterval { get; set; } = 2;


            /// <summary>
            /// Gets or sets the label position.
            /// </summary>
            /// <value>The label position.</value>
            [JsonProperty("label-position")]
            public string LabelPosition { get; set; } = "outside";
        }

		[JsonProperty("y-axis")]
		public YAxisCls YAxis { get; set; } = new YAxisCls();
        /// <summary>
        /// AxisType has no default and stays null unless the JSON provides it; labels default to
        /// inside the plot.
        /// </summary>
        public class YAxisCls
        {
            /// <summary>
            /// Chart type. Possible values: numeric,datetime.
            /// </summary>
            /// <value>The type of the axis.</value>
            [JsonProperty("type")]
            public string AxisType { get; set; } 


            /// <summary>
            /// Gets or sets the ticks per interval.
            /// </summary>
            /// <value>The ticks per interval.</value>
            [JsonProperty("ticks-per-interval")]
            public int TicksPerInterval { get; set; }

            [JsonProperty("label-interval")]
            public int LabelInterval { get; set; }

            /// <summary>
            /// Gets or sets the label position.
            /// </summary>
            /// <value>The label position.</value>
            [JsonProperty("label-position")]
            public string LabelPosition { get; set; } = "inside";
        }


		/// <summary>
		/// Raw configured value; the property falls back to the default background color whenever
		/// it is null, empty or whitespace.
		/// </summary>
		string gridLineColor;

		/// <summary>
		/// (Optional) The color or the grid lines inside the chart
		/// </summary>
		[JsonProperty("grid-line-color")]
		public string GridLineColor
		{
			// Never returns null or blank: for example, "" or "  " both read as
			// DefaultColors.DefaultBackground.
			get
			{
				if (string.IsNullOrWhiteSpace(gridLineColor))
				{
					return DefaultColors.DefaultBackground;
				}
				return gridLineColor;
			}
			set
			{
				gridLineColor = value;
			}
		}

		/// <summary>
		/// Kept as strings, not numbers, so the renderer must parse them; null means the bound is
		/// not fixed by config.
		/// </summary>
		[JsonProperty("vertical-axis-min")]
		public string VerticalAxisMinimumValue { get; set; }
		[JsonProperty("vertical-axis-max")]
		public string VerticalAxisMaximumValue { get; set; }

		/// <summary>
		/// Gets or sets the colors of the chart.
		/// </summary>
		[JsonProperty("chart-colors")]
		public List<string> ChartColors { get; set; }
	}
}
