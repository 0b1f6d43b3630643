using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters
{
    /// <summary>
    /// A contact linked to a cost center, as the cost-center endpoints return it.
    /// </summary>
    public class CostCenterContact
    {
        [JsonProperty("contact_id")]
        public int ContactId { get; set; }

        [JsonProperty("contact_name")]
        public string ContactName { get; set; }
    }
}
