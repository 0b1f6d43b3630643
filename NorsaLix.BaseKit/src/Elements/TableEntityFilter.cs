/*
 * Filter data from JSON: an integer entity id and a list of entry id strings, which stays null if
 * its key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class TableEntityFilter
    {
        public TableEntityFilter()
        {
        }

        [JsonProperty("entity-id")]
        public int EntityId { get; set; }

        [JsonProperty("entity-entry-ids")]
        public List<string> EntityEntryIds { get; set; }
    }
}
