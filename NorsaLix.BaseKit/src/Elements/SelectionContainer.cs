/*
 * Settings for choosing values from a table: the mode, the table's name, URL and id, which column
 * supplies the value and which column is displayed, an optional joined multi-column display, a
 * list count and a border colour. It uses the grid default size.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class SelectionContainer : ContainerDataAware
    {

        public override Size DefaultSize {
            get
            {
                return DefaultSizes.Grid;
            }
        }

        /// <summary>
        /// Lists the column indices to show together and the string placed between them, which is
        /// empty by default.
        /// </summary>
        public class AdvancedColumnDisplayInfo
        {
            [JsonProperty("column-indicies")]
            public List<int> ColumnIndicies { get; set; } = new List<int>();

            [JsonProperty("join")]
            public string ColumnJoiner { get; set; } = "";
        }

        [JsonProperty("selection-mode")]
        public string SelectionMode { get; set; }

        [JsonProperty("table-name")]
        public string TableName { get; set; }

        [JsonProperty("table-url")]
        public string TableUrl { get; set; }

        /// <summary>
        /// Stays -1 when table-id is absent.
        /// </summary>
        [JsonProperty("table-id")]
        public int TableId { get; set; } = -1;

        [JsonProperty("column-index")]
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Nullable, so a missing column-index-display is null rather than 0.
        /// </summary>
        [JsonProperty("column-index-display")]
        public int? ColumnIndexDisplay { get; set; }

        [JsonProperty("advanced-column-display")]
        public AdvancedColumnDisplayInfo AdvancedColumnDisplay { get; set; }

        [JsonProperty("list-count")]
        public int ListCount { get; set; }

        /// <summary>
        /// Black (#000000) unless the JSON gives another colour.
        /// </summary>
        [JsonProperty("border-color")]
        public string BorderColor { get; set; } = "#000000";

    }
}
