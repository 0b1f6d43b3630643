/*
 * Json.NET model of a table row: a row id and its cell values as strings.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TableRowData
    {

        [JsonProperty("row_id")]
        public string RowId { get; set; }

        [JsonProperty("values")]
        public string[] Values { get; set; }

        /// <summary>
        /// These display settings are set in code; JsonIgnore keeps them out of JSON in both
        /// directions.
        /// </summary>
        [JsonIgnore] public double CellWidth { get; set; }
        [JsonIgnore] public string SeparatorColor { get; set; }
        [JsonIgnore] public double SeparatorSize { get; set; }
        [JsonIgnore] public string TextColor { get; set; }
        [JsonIgnore] public string FontFamily { get; set; }
    }
}
