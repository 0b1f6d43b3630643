/*
 * Per-column layout options: horizontal and vertical text alignment, both centered by default,
 * plus padding. TextAlign comes from TableReportContainer through the static using.
 */
using Newtonsoft.Json;
using static NorsaLix.BaseKit.Elements.Reporting.Renderers.TableReportContainer;

namespace NorsaLix.BaseKit.Elements
{
    public class TableColumnOptions
    {
        [JsonProperty("text-horizontal-alignment")]
        public TextAlign TextHorizontalAlignment { get; set; } = TextAlign.CENTER;
        [JsonProperty("text-vertical-alignment")]
        public TextAlign TextVerticalAlignment { get; set; } = TextAlign.CENTER;
        /// <summary>
        /// Uses the two-argument constructor, so all four sides start at 0.
        /// </summary>
        [JsonProperty("column-padding")]
        public TableColumnPadding Padding { get; set; } = new TableColumnPadding(0, 0);
    }
}
