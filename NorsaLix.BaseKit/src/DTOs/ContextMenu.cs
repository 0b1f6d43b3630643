/*
 * Context menu that adds to the shared menu base a list of filter entries read from the JSON key
 * "filter".
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class ContextMenu : AbstractMenu
    {
        [JsonProperty("filter")]
        public List<FilterEntry> Filters { get; set; }
    }
}
