/*
 * Settings for working with one table row: the table id, whether it can be edited, a column name
 * and value, a data context, and a fields map from string keys to flag dictionaries. It uses the
 * grid default size.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using Newtonsoft.Json;


namespace NorsaLix.BaseKit.Elements
{
    public class SingleRowSelectionContainer : ContainerDataAware
    {

        public override Size DefaultSize {
            get {
                return DefaultSizes.Grid;
            }
        }

        /// <summary>
        /// Plain int, so a missing table-id becomes 0, unlike the -1 that SelectionContainer uses.
        /// </summary>
        [JsonProperty("table-id")]
        public int TableId { get; set; }

        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("column-name")]
        public string ColumnName { get; set; }

        [JsonProperty("column-value")]
        public string ColumnValue { get; set; }

        [JsonProperty("data-context")]
        public DataContext DataContext { get; set; }

        /// <summary>
        /// Two-level map from a string key to named boolean flags; null when the JSON omits fields.
        /// </summary>
        [JsonProperty("fields")]
        public Dictionary<string, Dictionary<string, bool>> Fields { get; set; }

    }
}
