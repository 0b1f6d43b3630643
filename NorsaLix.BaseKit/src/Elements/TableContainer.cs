/*
 * Configuration for a data-bound table read from JSON, extending ContainerDataAware with a row
 * limit, columns, ordering, axis settings, a time range, devices and zoom options. Most properties
 * are plain wrappers over private fields. A few apply fallbacks on read or write: GridLineColor
 * falls back to a default color, and LimitText substitutes a default sentence and resolves through
 * the language service. The constructor sets descending sort. Reloading is always reported as
 * disabled, whatever the JSON holds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class TableContainer : ContainerDataAware
    {
        private string gridLineColor;
        private int limit;
        private List<TableColumn> columns;
        private String orderBy;
        private Sort sortType;
        private string xLims;
        private string yLims;
        /// <summary>
        /// Both axis objects start non-null with their own defaults, so a JSON document without
        /// x-axis or y-axis still yields axis settings.
        /// </summary>
        private XAxisCls xAxis = new XAxisCls();
        private YAxisCls yAxis = new YAxisCls();

        public override Size DefaultSize { get { return DefaultSizes.Table; } }

        [JsonProperty("limit")]
        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        [JsonProperty("columns")]
        public List<TableColumn> Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        [JsonProperty("order-by")]
        public String OrderBy
        {
            get { return orderBy; }
            set { orderBy = value; }
        }

        [JsonProperty("sort-type")]
        public Sort SortType
        {
            get { return sortType; }
            set { sortType = value; }
        }

        /// <summary>
        /// The minimum is kept in yLims and the maximum in xLims below. Both pass through as
        /// unparsed strings.
        /// </summary>
        [JsonProperty("vertical-axis-min")]
        public string VerticalAxisMinimumValue
        {
            get { return yLims; }
            set { yLims = value; }
        }

        [JsonProperty("vertical-axis-max")]
        public string VerticalAxisMaximumValue
        {
            get { return xLims; }
            set { xLims = value; }
        }

        [JsonProperty("x-axis")]
        public XAxisCls XAxis
        {
            get { return xAxis; }
            set { xAxis = value; }
        }

        [JsonProperty("y-axis")]
        public YAxisCls YAxis
        {
            get { return yAxis; }
            set { yAxis = value; }
        }

        /// <summary>
        /// Always false and excluded from JSON, so no payload can turn reloading on for a table.
        /// </summary>
        [JsonIgnore]
        public override bool IsReloadingEnabled { get { return false; } }

        [JsonProperty("grid-line-color")]
        public string GridLineColor
        {
            get
            {
                // Null, empty or whitespace-only values, such as "  ", read back as
                // DefaultColors.DefaultBackground. The field itself keeps whatever was set.
                if (String.IsNullOrWhiteSpace(gridLineColor))
                    return DefaultColors.DefaultBackground;
                return gridLineColor;
            }
            set
            {
                gridLineColor = value;
            }
        }

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        [JsonProperty("can-refresh")]
        public bool CanRefresh { get; set; } = true;

        [JsonProperty("infinite")]
        public bool IsInfiniteScrollingEnabled { get { return isInfiniteScrollingEnabled; } set { isInfiniteScrollingEnabled = value; } }

        private bool isInfiniteScrollingEnabled = false;

        [JsonProperty("from-ts")]
        public string FromTimeStamp { get; set; }
        [JsonProperty("last-ts")]
        public string LastTimeStamp { get; set; }
        [JsonProperty("devices")]
        public String[] Devices { get; set; }
        [JsonProperty("generic-reporting-container-id")]
        public String GenericReportingContainerId { get; set; }
        [JsonProperty("zoom-in")]
        public bool ZoomIn { get; set; }

        /// <summary>
        /// This attribute still applies to ZoomEnabled; the doc comment between them does not
        /// change that.
        /// </summary>
        [JsonProperty("zoom-enabled")]

        /// <summary>
        /// Specifies whether it's possible to zoom on this component or not
        /// </summary>
        public bool ZoomEnabled { get; set; }


        [JsonProperty("zoom-mode")]
        public short ZoomMode { get; set; }


        private string _limit_text_val;
        [JsonProperty("limit-text")]
        public string LimitText
        {
            get { return _languageService.GetText("limit-text", this._limit_text_val, I18nText); }
            // Null, empty or the literal "text" is replaced by the default sentence. Until this
            // setter runs the field is null, and that null is what goes to GetText.
            set
            {
                if (String.IsNullOrEmpty(value) || value.Equals("text"))
                    this._limit_text_val = "Max 10 devices will be shown";
                else
                    this._limit_text_val = value;
            }
        }
        /// <summary>
        /// Defaults used when the JSON omits them: label interval 2, type datetime, interval hours
        /// and labels outside. TickInterval stays 0.
        /// </summary>
        public class XAxisCls
        {
            [JsonProperty("tick-interval")]
            public int TickInterval { get; set; }

            [JsonProperty("label-interval")]
            public int LabelInterval { get; set; } = 2;

            [JsonProperty("type")]
            public string AxisType { get; set; } = "datetime";

            [JsonProperty("interval-type")]
            public string IntervalType { get; set; } = "hours";

            [JsonProperty("label-position")]
            public string LabelPosition { get; set; } = "outside";
        }

        /// <summary>
        /// Only LabelPosition has a default, inside. The other fields stay 0 or null unless the
        /// JSON sets them.
        /// </summary>
        public class YAxisCls
        {
            [JsonProperty("ticks-per-interval")]
            public int TicksPerInterval { get; set; }

            [JsonProperty("label-interval")]
            public int LabelInterval { get; set; }

            [JsonProperty("type")]
            public string AxisType { get; set; }

            [JsonProperty("label-position")]
            public string LabelPosition { get; set; } = "inside";
        }

        public TableContainer()
        {
            // Overrides the enum default of ASC, which is the value 0, so a table sorts descending
            // unless sort-type is present in the JSON.
            SortType = Sort.DESC;
        }

        public enum Sort
        {
            ASC,
            DESC
        }
    }
}
