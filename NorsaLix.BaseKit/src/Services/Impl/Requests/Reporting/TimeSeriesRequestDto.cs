using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    /// <summary>
    /// Non-aggregated time-series read; start and end are Unix times in milliseconds.
    /// </summary>
    public class TimeSeriesRequestDto
    {
        [JsonProperty("deviceUids")]
        public List<string> DeviceUids { get; set; }

        [JsonProperty("measureNames")]
        public List<string> MeasureNames { get; set; }

        [JsonProperty("startUnixTsMs")]
        public Int64 StartUnixTsMs { get; set; }

        [JsonProperty("endUnixTsMs")]
        public Int64 EndUnixTsMs { get; set; }

        [JsonProperty("timeZoneString")]
        public string TimeZoneString { get; set; }

        [JsonProperty("entityFilter")]
        public List<EntityEntryIds> EntityFilter { get; set; }

        [JsonProperty("entityColumnsToSelect")]
        public List<EntityColumns> EntityColumnsToSelect { get; set; }
    }

    /// <summary>
    /// Keeps only rows whose entity entries are in the list.
    /// </summary>
    public class EntityEntryIds
    {
        [JsonProperty("entityId")]
        public int EntityId { get; set; }

        [JsonProperty("entryUidsToFilterBy")]
        public List<string> EntryUidsToFilterBy { get; set; }
    }

    /// <summary>
    /// The columns to join in from one entity.
    /// </summary>
    public class EntityColumns
    {
        [JsonProperty("entityId")]
        public int EntityId { get; set; }

        [JsonProperty("columns")]
        public List<TimeSeriesEntityColumn> Columns { get; set; } = new List<TimeSeriesEntityColumn>();
    }

    public class TimeSeriesEntityColumn
    {
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }
    }
}
