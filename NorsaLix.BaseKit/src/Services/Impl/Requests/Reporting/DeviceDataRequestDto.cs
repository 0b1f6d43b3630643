/*
 * Describes a reporting data query: a data source, devices, columns and a time range, plus
 * optional filters, joined entity columns and sort order, each list nested as its own small JSON
 * object type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    public class DeviceDataRequestDto
    {
        /// <summary>
        /// Initializes nothing, so every list stays null, and is written as JSON null, until set.
        /// </summary>
        public DeviceDataRequestDto()
        {
        }

        [JsonProperty("datasourceUid")]
        public String DatasourceUid { get; set; }

        [JsonProperty("deviceUids")]
        public List<String> DeviceUids { get; set; }

        [JsonProperty("columnNames")]
        public List<String> ColumnNames { get; set; }

        [JsonProperty("startUnixTsMs")]
        public Int64 StartUnixTsMs { get; set; }

        [JsonProperty("endUnixTsMs")]
        public Int64 EndUnixTsMs { get; set; }

        [JsonProperty("columnFilters")]
        public List<ColumnFilter> ColumnFilters { get; set; }

        [JsonProperty("entityFilters")]
        public List<EntityFilter> EntityFilters { get; set; }

        [JsonProperty("entityColumns")]
        public List<EntityColumn> EntityColumns { get; set; }

        /// <summary>
        /// SortOrder is the column and order pair declared with the condition types in the same
        /// namespace.
        /// </summary>
        [JsonProperty("sortOrder")]
        public List<SortOrder> SortOrder { get; set; }
    }

    public class EntityColumn
    {
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }

        [JsonProperty("entityId")]
        public int EntityId { get; set; }

        [JsonProperty("joinColumnName")]
        public string JoinColumnName { get; set; }
    }

    /// <summary>
    /// Pairs one entity id with a list of entry ids held as strings.
    /// </summary>
    public class EntityFilter
    {
        [JsonProperty("entityId")]
        public int EntityId { get; set; }

        [JsonProperty("entityEntryIds")]
        public List<String> EntityEntryIds { get; set; }
    }
}
