using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters.Contacts
{
    /// <summary>
    /// One contact, as returned by the contact GET, POST and PUT calls.
    /// </summary>
    public class GetContactResponse : AbstractResponse
    {
        [JsonProperty("id")]
        public int ContactId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("mobilephone_number")]
        public string MobilephoneNumber { get; set; }
    }
}
