/*
 * Defines the common base for client-data responses and two result wrappers, one generic and one
 * fixed to strings, each holding an array of row/field items. Callers check HasResult before
 * calling getFirstResult, which indexes the array directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ClientDataGenericResponse : AbstractResponse
    {
    }

    public class ClientDataInputResponse<T> : ClientDataGenericResponse
    {
        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET fills it from a key matching the property
        /// name.
        /// </summary>
        public List<T> RootArray { get; set; }

        [JsonProperty("results")]
        public ClientDataItem<T>[] results { get; set; }

        /// <summary>
        /// True only when results is non-null and holds at least one item; an empty array counts as
        /// no result.
        /// </summary>
        public bool HasResult()
        {
            if (results == null) return false;
            if (results.Length == 0) return false;

            return true;
        }

        /// <summary>
        /// No checks here: null results throw NullReferenceException and an empty array throws
        /// IndexOutOfRangeException, so call HasResult first.
        /// </summary>
        public ClientDataItem<T> getFirstResult()
        {
            return results[0];
        }

    }

    public class ClientDataItem<T>
    {
        [JsonProperty("row_id")]
        public long rowId { get; set; }

        [JsonProperty("field_id")]
        public string columnId { get; set; }

        [JsonProperty("label")]
        public string label { get; set; }

        [JsonProperty("value")]
        public T Value { get; set; }           // value for returned data
    }


    public class ClientDataTextDataResponse : ClientDataGenericResponse
    {
        [JsonProperty("results")]
        public ClientDataItem<string>[] results { get; set; }

        public bool HasResult()
        {
            if (results == null) return false;
            if (results.Length == 0) return false;

            return true;
        }

        public ClientDataItem<string> getFirstResult()
        {
            return results[0];
        }
    }

}
