/*
 * Optional date and date-time format strings read from JSON. Both start as null, so null means no
 * format was supplied.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class DataFormats
    {
        public DataFormats()
        {
            DateFormat = null;
            DateTimeFormat = null;
        }

        [JsonProperty("date-format")]
        public string DateFormat { get; set; }

        [JsonProperty("datetime-format")]
        public string DateTimeFormat { get; set; }
    }
}
