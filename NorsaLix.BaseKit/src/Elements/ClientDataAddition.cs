/*
 * Describes extra client data for a relation: an id, a filter and a list of column mappings. Each
 * mapping links a column index to a reference value, a variable, a field name and a uniqueness
 * flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class ClientDataAddition
    {
        /// <summary>
        /// Explicitly 0 when the JSON has no relation-id key.
        /// </summary>
        [JsonProperty("relation-id")]
        public int RelationId { get; set; } = 0;

        [JsonProperty("filter")]
        public FilterValue filterValue { get; set; }

        [JsonProperty("column-mapping")]
        public List<ColumnMappingInfo> ColumnMapping { get; set; }

        public class ColumnMappingInfo
        {
            [JsonProperty("column-index")]
            public int ColumnIndex { get; set; }
            [JsonProperty("reference-value")]
            public string Reference { get; set; }
            [JsonProperty("magic-var")]
            public string MagicVariable { get; set; }
            [JsonProperty("field-name")]
            public string FieldName { get; set; }
            [JsonProperty("unique")]
            public bool IsUnique{ get; set; }
        }
    }
}
