/*
 * Wraps any parameter object T with page and pageSize numbers; it does not derive from
 * AbstractRequest.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class PaginatedRequest<T>
    {

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("requestParams")]
        public T RequestParams { get; set; }
    }
}
