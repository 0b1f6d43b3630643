/*
 * Declares two types. EntityReplace holds an id with a match column and a replace column.
 * TableFeature is a DataTableColumn that adds a show-if-null flag and an EntityReplace, which is
 * null when the JSON omits it.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;

namespace NorsaLix.BaseKit.Elements
{
    public class EntityReplace {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("column-match")]
        public string ColumnMatch { get; set; }
        [JsonProperty("column-replace")]
        public string ColumnReplace { get; set; }
    }
    public class TableFeature : DataTableColumn
    {
        public TableFeature()
        {
        }

        [JsonProperty("show-if-null")]
        public bool ShowIfNull { get; set; }
        [JsonProperty("entity-replace")]
        public EntityReplace EntityReplace { get; set; }
    }
}
