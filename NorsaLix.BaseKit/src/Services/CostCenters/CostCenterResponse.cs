using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters
{
    /// <summary>
    /// One cost center as listed by the cost-center endpoints.
    /// </summary>
    public class CostCenterResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("contacts")]
        public List<CostCenterContact> Contacts { get; set; } = new List<CostCenterContact>();
    }
}
