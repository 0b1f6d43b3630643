/*
 * Json.NET model of one page of device data for reporting: the page number, rows per page, result
 * size and a nested result. The result holds rows of SingleRow cells, each naming its column,
 * source, entity and join column and carrying its values as strings. It also carries flags for
 * truncation and stale configuration and the names of evicted columns.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;
using NorsaLix.BaseKit.Utils.Converters;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceDataResultPaginatedDto : ReportingBaseResponse
    {
        #region Public Properties

        [JsonProperty("page")]
        public int Page { get; set; }
        [JsonProperty("rowsPerPage")]
        public int RowsPerPage { get; set; }
        [JsonProperty("resultSize")]
        public int ResultSize { get; set; }
        [JsonProperty("result")]
        public DeviceDataResult Result { get; set; }

        #endregion

        #region Public Types

        [JsonObject(MemberSerialization.OptIn)]
        public class DeviceDataResult
        {
            #region Public Properties

            /// <summary>
            /// The outer list has one entry per row, and each inner list has one SingleRow per cell
            /// of that row.
            /// </summary>
            [JsonProperty("rowsList")]
            public List<List<SingleRow>> RowsList { get; set; }
            [JsonProperty("wasMoreResultsThanMax")]
            public bool WasMoreResultsThanMax { get; set; }
            [JsonProperty("evictedColumnNames")]
            public List<string> EvictedColumnNames { get; set; }
            [JsonProperty("basedOnStaleConfiguration")]
            public bool BasedOnStaleConfiguration { get; set; }

            #endregion
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class SingleRow
        {
            #region Public Properties

            [JsonProperty("columnSource")]
            public string ColumnSource { get; set; }
            /// <summary>
            /// The JSON value passes through JsonStringToArrayConverter, which produces the list of
            /// strings stored here.
            /// </summary>
            [JsonProperty("value")]
            [JsonConverter(typeof(JsonStringToArrayConverter))]
            public List<string> Value { get; set; }
            [JsonProperty("columnName")]
            public string ColumnName { get; set; }
            [JsonProperty("entityColumnName")]
            public string EntityColumnName { get; set; }
            /// <summary>
            /// Required.Default lets entityId be absent, which leaves EntityId at 0.
            /// </summary>
            [JsonProperty("entityId", Required = Required.Default)]
            public int EntityId { get; set; }
            [JsonProperty("joinColumnName")]
            public string JoinColumnName { get; set; }

            #endregion
        }

        #endregion
    }
}
