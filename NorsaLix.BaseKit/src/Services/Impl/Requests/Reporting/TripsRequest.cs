using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    /// <summary>
    /// Filter request of the aggregated trip list.
    /// </summary>
    public class TripsRequest : AbstractRequest
    {
        [JsonProperty("tripPropertiesToSelect")]
        public List<ColumnForSelect> TripPropertiesToSelect { get; set; }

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
