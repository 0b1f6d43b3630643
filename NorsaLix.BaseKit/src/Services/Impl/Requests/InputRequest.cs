/*
 * Bodies that send one typed value under "value", where T sets its JSON shape;
 * InputRequestClient<T> also names a relation row and a field, through AbstractClientRequest,
 * which adds no members.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class InputRequest<T> : AbstractRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        public T Value { get; set; }
    }

    public class AbstractClientRequest : AbstractRequest
    {
    }

    public class InputRequestClient<T> : AbstractClientRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("relation_row_id")]
        public long RowId { get; set; }

        [JsonProperty("field_id")]
        public string ColumnId { get; set; }

        [JsonProperty("value")]
        public T Value { get; set; }
    }
}
