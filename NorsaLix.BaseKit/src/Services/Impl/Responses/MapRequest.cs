/*
 * Request body listing selected POIs; the constructor starts the list empty, so it serializes as
 * [] rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class MapRequest : AbstractRequest
    {
        [JsonProperty("pois")]
        public List<string> SelectedPOIs { get; set; }

        public MapRequest()
        {
            this.SelectedPOIs = new List<string>();
        }
    }
}
