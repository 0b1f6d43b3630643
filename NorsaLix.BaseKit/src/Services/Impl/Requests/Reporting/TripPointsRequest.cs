using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    /// <summary>
    /// Filter request of the route points of one or more trips.
    /// </summary>
    public class TripPointsRequest : AbstractRequest
    {
        [JsonProperty("columnsForSelect")]
        public List<ColumnForSelect> ColumnsForSelect { get; set; }

        [JsonProperty("conditionPlaceholders")]
        public List<ConditionPlaceholder> ConditionPlaceholders { get; set; }

        [JsonProperty("maxResultCount")]
        public MaxResultCount MaxResultCount { get; set; }

        [JsonProperty("orderingFilters")]
        public List<OrderingFilter> OrderingFilters { get; set; }

        [JsonProperty("pagingRequestParams")]
        public PagingRequestParams PagingRequestParams { get; set; }
    }
}
