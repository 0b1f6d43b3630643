using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    /// <summary>
    /// Table report container.
    /// </summary>
    public class TableReportContainer : ViewContainer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TableReportContainer"/> class.
		/// </summary>
		public TableReportContainer()
		{
		}


        /// <summary>
        /// The uuid of a datasource to use to fetch the data
        /// </summary>
        /// <value>The datasource uuid.</value>
        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }

        /// <summary>
        /// Gets or sets the text horizontal alignment.
        /// Possible Values: START,CENTER,END
        /// </summary>
        /// <value>The text horizontal alignment.</value>
        [JsonProperty("text-horizontal-alignment")]
		public TextAlign TextHorizontalAlignment { get; set; } = TextAlign.CENTER;


        /// <summary>
        /// Possible Values: START,CENTER,END
        /// </summary>
        [JsonProperty("text-vertical-alignment")]
        public TextAlign TextVerticalAlignment { get; set; } = TextAlign.CENTER;

        /// <summary>
        /// Table Feature List.
        /// </summary>
        /// <value>The table features.</value>
        [JsonProperty("features")]
		public List<TableFeature> Features { get; set; }


        /// <summary>
        /// Gets or sets the column padding.
        /// </summary>
        /// <value>The column padding.</value>
        [JsonProperty("column-padding")]
		public TableColumnPadding ColumnPadding { get; set; } = new TableColumnPadding(10, 5);

		// --------------Filters-HTTP--------------------

		/// <summary>
		/// a list of additional filters to filter the results by the entity columns, currently only "filter-by-column" is supported
		/// </summary>
		/// <value>The additional column filters.</value>
		[JsonProperty("additional-column-filters")]
		public List<TableColumnFilter> AdditionalColumnFilters { get; set; } = new List<TableColumnFilter>();

        /// <summary>
        /// Left null when absent, unlike EntityColumns and EntityFilters, which default to empty
        /// lists.
        /// </summary>
        [JsonProperty("entity-columns-to-select")]
        public Dictionary<string, string> EntityColumnsToSelect { get; set; }


        /// <summary>
        /// a local timestamp as formatted string, or timestamp 0 for dynamic resolving
        /// </summary>
        /// <value>From time stamp.</value>
        [JsonProperty("from-ts")]
        public string FromTimeStamp { get; set; }


        /// <summary>
        /// Local timstamp as formatted string LocaL timestamp as formatted string, or timestamp 0 for dynamic resolving. Requiers local DATE - TIME format. Should be resolvable by C # DateTime.Parse
        /// </summary>
        [JsonProperty("last-ts")]
        public string LastTimeStamp { get; set; }



        /// <summary>
        /// a list of columns in order of their appearance in the table
        /// </summary>
        /// <value>The entity columns.</value>
        [JsonProperty("entity-columns")]
		public List<TableEntityColumn> EntityColumns { get; set; } = new List<TableEntityColumn>();

        /// <summary>
        /// a list of filters to apply on the entity columns if the device can read this entity
        /// </summary>
        /// <value>The entity filters.</value>
        [JsonProperty("entity-filters")]
		public List<TableEntityFilter> EntityFilters { get; set; } = new List<TableEntityFilter>();



		// ------------GUIOPTIONS------------

		/// <summary>
		/// Gets a value indicating whether this instance can refresh.
		/// </summary>
		/// <value><c>true</c> if this instance can refresh; otherwise, <c>false</c>.</value>
		[JsonProperty("can-refresh")]
		public bool CanRefresh { get; set; } = true;

        /// <summary>
        /// Null means no ordering column is configured; SortType then keeps its default of ASC, the
        /// first enum member.
        /// </summary>
        [JsonProperty("order-by")]
		public string OrderBy { get; set; }

        [JsonProperty("sort-type")]
		public Sort SortType { get; set; }

        /// <summary>
        /// Used only in TEXT display mode; the default display is COLLECTION, so the separator
        /// matters only when "multiple-value-display" is 0.
        /// </summary>
        [JsonProperty("multiple-value-separator")]
		public string MultipleValueSeparator { get; set; } = " | ";

        ///Displays the multiple values in the column
		///Possible values: 
		///0: TEXT - The multiple values are displayed by using the case Multiple Value Separator.
		///1: COLLECTION - The multiple values are displayed in a collection container.
		[JsonProperty("multiple-value-display")]
		public MultipleValueDisplayType MultipleValueDisplay { get; set; } = MultipleValueDisplayType.COLLECTION;

        /// <summary>
        /// Gets or sets the color of the collection frame.
        /// </summary>
        /// <value>The color of the collection frame.</value>
        [JsonProperty("collection-frame-color")]
		public string CollectionFrameColor { get; set; } = "#e6e6e6";

		/// <summary>
		/// Gets or sets the height of the row.
		/// </summary>
		/// <value>The height of the row.</value>
		[JsonProperty("row-height")]
		public int RowHeight { get; set; } = -1;

		/// <summary>
		/// Whether the header row is displayed.
		/// </summary>
		/// <value><c>true</c> if the header row is shown; otherwise, <c>false</c>.</value>
		[JsonProperty("show-header")]
		public bool ShowHeader { get; set; } = true;

		/// <summary>
		/// The background color of every second row
		/// </summary>
		/// <value>The default color of the alternating.</value>
		[JsonProperty("alternating-color")]
		public string AlternatingColor { get; set; }

		/// <summary>
		/// The background color of the header row
		/// </summary>
		/// <value>The color of the default header.</value>
		[JsonProperty("header-color")]
		public string HeaderColor { get; set; }

		/// <summary>
		/// Raw configured value; the getter substitutes the default background color for null or
		/// blank, as in ChartReportContainer.
		/// </summary>
		string gridLineColor;

		/// <summary>
		/// Gets or sets the color of the grid line.
		/// </summary>
		/// <value>The color of the grid line.</value>
		[JsonProperty("grid-line-color")]
		public string GridLineColor { 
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

		bool isInfiniteScrollingEnabled;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is infinite scrolling enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is infinite scrolling enabled; otherwise, <c>false</c>.</value>
		[JsonProperty("infinite")]
		public bool IsInfiniteScrollingEnabled { 
			get { 
				return isInfiniteScrollingEnabled; 
			} 
			set {
				isInfiniteScrollingEnabled = value;
			}
		}

        /// <summary>
        /// The table defaults to 10 results and pages of 20, while the chart defaults to 1000 per
        /// page.
        /// </summary>
        [JsonProperty("result-max-count")]
		public int ResultMaxCount { get; set; } = 10;

		[JsonProperty("page-size")]
		public int PageSize { get; set; } = 20;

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
		/// Enums are read from JSON as ordinals by default, so TEXT is 0 and COLLECTION is 1, as
		/// the comment on MultipleValueDisplay states; reordering members changes their meaning.
		/// </summary>
		public enum MultipleValueDisplayType
		{
			TEXT,
			COLLECTION
		}

		public enum TextAlign 
		{
			START,
			CENTER,
			END
		}

		public enum Sort
		{
			ASC,
			DESC
		}
		/// <summary>
		/// Container identifier of the devices selector container from which to read the selected device identifiers.
		/// </summary>
		[JsonProperty("device-selector-container-id")]
		public string DeviceSelectorContainerId { get; set; }
    }
}
