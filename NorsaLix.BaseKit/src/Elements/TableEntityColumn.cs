/*
 * A DataTableColumn extended with a column name, an integer entity id read from entity-id into
 * EntitydId, and a join column name.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;

namespace NorsaLix.BaseKit.Elements
{
    public class TableEntityColumn : DataTableColumn
    {
        public TableEntityColumn()
        {
        }

        [JsonProperty("column-name")]
        public string ColumnName { get; set; }

        [JsonProperty("entity-id")]
        public int EntitydId { get; set; }

        [JsonProperty("join-column-name")]
        public string JoinColumnName { get; set; }
    }
}
