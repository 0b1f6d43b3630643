/*
 * Base type giving every derived menu a JSON-mapped heading string.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public abstract class AbstractMenu
    {
        [JsonProperty("heading")]
        public string Heading { get; set; }
    }
}
