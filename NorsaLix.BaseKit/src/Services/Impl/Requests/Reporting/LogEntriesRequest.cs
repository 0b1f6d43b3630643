/*
 * Small JSON building blocks for reporting queries: column selection, named condition groups,
 * ordering, result caps, paging and sort order. ConditionPlaceholder carries a name and a
 * ConditionsHolder, which keeps three typed condition lists; each Condition<T> pairs a column, an
 * operation string and a value whose JSON shape follows T.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Services.Impl.Requests.Reporting
{
    public class ColumnForSelect
    {
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }
    }

    public class ConditionPlaceholder
    {
        [JsonProperty("conditionPlaceholderName")]
        public string ConditionPlaceholderName { get; set; }

        [JsonProperty("conditionsHolder")]
        public ConditionsHolder ConditionsHolder { get; set; }
    }

    public class ConditionsHolder
    {
        /// <summary>
        /// Creating the lists here means an untouched holder serializes as three empty arrays, not
        /// nulls, and callers can add without null checks.
        /// </summary>
        public ConditionsHolder()
        {
            DimensionConditions = new List<Condition<object>>();
            MultiDimensionConditions = new List<Condition<List<object>>>();
            TimestampConditions = new List<Condition<long>>();

        }

        /// <summary>
        /// T is object, so any single JSON value fits here; multiDimensionConditions takes a list
        /// per condition and timestampConditions a long.
        /// </summary>
        [JsonProperty("dimensionConditions")]
        public List<Condition<object>> DimensionConditions { get; set; }

        [JsonProperty("multiDimensionConditions")]
        public List<Condition<List<object>>> MultiDimensionConditions { get; set; }

        [JsonProperty("timestampConditions")]
        public List<Condition<long>> TimestampConditions { get; set; }

    }

    public class Condition<T>
    {
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }

        [JsonProperty("conditionOperation")]
        public string ConditionOperation { get; set; }

        /// <summary>
        /// The lowercase name is the property's own; the JSON key is "value" either way.
        /// </summary>
        [JsonProperty("value")]
        public T value { get; set; }
    }

    public class OrderingFilter
    {
        [JsonProperty("columnName")]
        public string ColumnName { get; set; }


        [JsonProperty("orderingFilterType")]
        public string OrderingFilterType { get; set; }
    }

    public class MaxResultCount
    {
        [JsonProperty("maxCount")]
        public long MaxCount { get; set; }

        [JsonProperty("resultCountType")]
        public string ResultCountType { get; set; }

    }

    public class PagingRequestParams
    {
        [JsonProperty("page")]
        public long Page { get; set; }

        [JsonProperty("resultsPerPage")]
        public long ResultsPerPage { get; set; }

    }

    public class SortOrder
    {
        [JsonProperty("column")]
        public string Column { get; set; }

        [JsonProperty("order")]
        public string Order { get; set; }
    }
}
