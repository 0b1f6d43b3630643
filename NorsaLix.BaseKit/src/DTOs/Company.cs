/*
 * Company settings read from JSON: key, name, base URL, logo, and the TIS client id, secret and
 * authorize, token and logout URLs. Only the TIS logout URL and the portal token URL have
 * defaults. Json.NET leaves a default in place when its key is missing from the JSON.
 */
using Newtonsoft.Json;
namespace NorsaLix.BaseKit.DTOs
{
    public class Company
    {

        [JsonProperty("company-key")]
        public string CompanyKey { get; set; }

        [JsonProperty("company-name")]
        public string CompanyName { get; set; }

        [JsonProperty("company-base-url")]
        public string CompanyBaseUrl { get; set; }

        [JsonProperty("company-logo")]
        public string CompanyLogoUrl { get; set; }

        [JsonProperty("tis-client-id")]
        public string TISClientId { get; set; }

        [JsonProperty("tis-client-secret")]
        public string TISClientSecret { get; set; }

        [JsonProperty("tis-authorize-url")]
        public string TISAuthUrl { get; set; }

        [JsonProperty("tis-token-url")]
        public string TISTokenUrl { get; set; }

        [JsonProperty("tis-logout-url")]
        public string TISLogoutUrl { get; set; } = "https://tis.example/logout";

        /// <summary>
        /// The default is a relative path, so it has to be combined with a host before it is
        /// requested.
        /// </summary>
        [JsonProperty("portal-token-url")]
        public string PortalTokenUrl { get; set; } = "/m_appbuilder/aat";

    }
}
