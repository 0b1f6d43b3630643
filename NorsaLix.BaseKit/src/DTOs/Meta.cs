/*
 * Paging metadata for a result: limit, page number, item count, number of pages and the list of
 * fields.
 */
using Newtonsoft.Json;
using System.Linq;
namespace NorsaLix.BaseKit.DTOs
{
    public class Meta
    {
        [JsonProperty("limit")]
        public long Limit { get; set; }

        [JsonProperty("page-number")]
        public long PageNumber { get; set; }

        [JsonProperty("count")]
        public long Count { get; set; }

        [JsonProperty("number-of-pages")]
        public long NumberOfPages { get; set; }

        [JsonProperty("fields")]
        public Field[] Fields { get; set; }

        /// <summary>
        /// Returns a copy without the last field. Null stays null, and an empty array is returned
        /// as the same instance. Three fields, for example, give a new array of the first two. The
        /// final ToArray makes one more copy.
        /// </summary>
        public Field[] GetFieldsWithoutLast()
        {
            if (Fields == null) return null;
            if (Fields.Length == 0) return Fields;
            Field[] ret = new Field[Fields.Length - 1];
            for (int i = 0; i < Fields.Length - 1; i++)
            {
                ret[i] = Fields[i];
            }
            return ret.ToArray();
        }
    }

    public class Field
    {
        [JsonProperty("key")]
        public long Key { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
