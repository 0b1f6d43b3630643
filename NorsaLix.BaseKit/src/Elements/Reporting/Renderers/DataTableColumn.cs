/*
 * Table column that extends a measurement with visibility and display options.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    public class DataTableColumn : Measurement
    {
        /// <summary>
        /// Defaults to true, so a column stays visible unless the JSON sets false.
        /// </summary>
        [JsonProperty("is-visible")]
        public bool IsVisible { get; set; } = true;
        public DataTableColumn()
        {
        }

        [JsonProperty("column-options")]
        public TableColumnOptions ColumnOptions { get; set; }
    }
}
