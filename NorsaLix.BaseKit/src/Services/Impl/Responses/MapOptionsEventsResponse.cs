/*
 * Deserializes the events array into MapEvent items for map options.
 */
using NorsaLix.BaseKit.DTOs.MapOptions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class MapOptionsEventsResponse : AbstractResponse
    {
        [JsonProperty("events")]
        public List<MapEvent> Events { get; set; }
    }
}
