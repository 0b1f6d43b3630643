using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Each value defaults to an empty string, so a missing JSON key yields "" rather than null and
    /// callers can concatenate or compare without a null check.
    /// </summary>
    public class WebshopAuthentication
    {
        /// <summary>
        /// Shop alias that corresponds to the legacy shop LocalStorage.alias
        /// </summary>
        [JsonProperty("webshop-alias")]
        public string WebShopAlias { get; set; } = "";

        /// <summary>
        /// Shop email for authenticating with the legacy shop. Email corresponds to LocalStorage.u
        /// </summary>
        [JsonProperty("webshop-email")]
        public string WebShopEmail { get; set; } = "";

        /// <summary>
        /// Shop hashed user password (shops still fully rely on passwords) that corresponds
        /// to LocalStorage.p
        /// </summary>
        [JsonProperty("webshop-password")]
        public string WebShopPassword { get; set; } = "";
    }
}
