/*
 * Describes a data grid read from JSON: a header, columns keyed by string, a search box, border
 * and image options, a filter key and value, a data source, links, and a column resizing flag.
 * DataContext holds the source settings, such as type, url, limit and interval. Column holds the
 * settings for each column, such as binding, alignment, order and size.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Elements
{
    public class GridContainer : ContainerDataAware
    {
        public override Size DefaultSize => DefaultSizes.Grid;

        [JsonProperty("header")]       
        public GridHeader Header { get; set; }

        [JsonProperty("columns")]
        public Dictionary<string, Column> Columns { get; set; }

        [JsonProperty("search-box")] 
        public SearchBox SearchBox { get; set; }

        [JsonProperty("border-color")] 
        public string BorderColor { get; set; }

        [JsonProperty("show-device-image")] 
        public bool ShowDeviceImage { get; set; }

        [JsonProperty("alternative-image")] 
        public string AlternativeImage { get; set; }

        [JsonProperty("filter-value")] 
        public string FilterValue { get; set; }

        [JsonProperty("filter-key")]
        public string FilterKey { get; set; }

        [JsonProperty("data-context")]
        public DataContext DataContext { get; set; }
        
        [JsonProperty("link")] 
        public string Link { get; set; }

        /// <summary>
        /// Alongside the single Link, this list holds one link per device group id.
        /// </summary>
        [JsonProperty("links-by-device-group")]
        public List<DeviceGroupLink> LinksByDeviceGroup { get; set; }
        
        [JsonProperty("allow-resizing-column")] 
        public bool AllowResizingColumn { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET binds it by the property name "Features"
        /// itself.
        /// </summary>
        public Dictionary<string, string> Features { get; set; }
    }

    public class DataContext
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("limit")]
        public int Limit { get; set; }
        [JsonProperty("candy-source-number")]
        public string CandySourceNumber { get; set; }
        /// <summary>
        /// Read from "candy-data-interval" into a long named Interval, so the JSON key and the
        /// property name differ.
        /// </summary>
        [JsonProperty("candy-data-interval")]
        public long Interval { get; set; }
    }

    public class Column
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("binding")]
        public string Binding { get; set; }
        /// <summary>
        /// Json.NET reads this Xamarin.Forms enum from either its member name or its integer value.
        /// </summary>
        [JsonProperty("text-alignment")]
        public TextAlignment HorizontalAlignment { get; set; }
        /// <summary>
        /// This key uses an underscore where the other keys use hyphens, so the JSON has to spell
        /// it "order_id".
        /// </summary>
        [JsonProperty("order_id")]
        public short OrderId { get; set; }
        [JsonProperty("column-type")]
        public string ColumnType { get; set; }
        [JsonProperty("size")]
        public Size Size { get; set; }
    }
}
