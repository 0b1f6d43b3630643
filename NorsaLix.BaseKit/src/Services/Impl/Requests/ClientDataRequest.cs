/*
 * Four request bodies built on AbstractRequest for rows of client data, using public fields, which
 * Newtonsoft serializes just as it does properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class ClientDataRequest : AbstractRequest
    {
        [JsonProperty("row_data")]
        public Dictionary<string, string> RowData;

        [JsonProperty("relation_id")]
        public int RelationId;

        /// <summary>
        /// Nullable, so an unset row id is written as JSON null rather than 0.
        /// </summary>
        [JsonProperty("id")]
        public int? RowId;
    }

    public class ClientDataCreationRequest : AbstractRequest
    {
        [JsonProperty("name")]
        public string Name;
    }

    public class ClientDataFieldAddRequest : AbstractRequest
    {
        [JsonProperty("name")]
        public string Name;
    }

    public class ClientDataDataAddRequest : AbstractRequest
    {
        /// <summary>
        /// Row values as an ordered list, unlike the keyed dictionary in ClientDataRequest.
        /// </summary>
        [JsonProperty("row_data")]
        public List<string> RowData;
    }
}
