using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters.Requests
{
    /// <summary>
    /// Cost-center update; Contacts holds contact ids and replaces the stored list.
    /// </summary>
    public class CostCenterRequest : AbstractRequest
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("contacts")]
        public List<int> Contacts { get; set; }
    }
}
