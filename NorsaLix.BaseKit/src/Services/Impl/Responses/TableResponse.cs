/*
 * Reads a table as a list of column descriptions and a list of rows, both DTO types.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class TableResponse : AbstractResponse
    {
        [JsonProperty("columns")]
        public List<TableColumnData> Columns { get; set; }

        [JsonProperty("rows")]
        public List<TableRowData> Rows { get; set; }
    }
}
