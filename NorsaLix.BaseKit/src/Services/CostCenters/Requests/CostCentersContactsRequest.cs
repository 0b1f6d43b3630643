using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters.Requests
{
    /// <summary>
    /// Body for creating or updating a contact.
    /// </summary>
    public class CostCentersContactsRequest : AbstractRequest
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("mobilephone_number")]
        public string MobilephoneNumber { get; set; }
    }
}
