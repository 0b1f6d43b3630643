using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    /// <summary>
    /// Does not derive from the base response; the token sits inside an object under "NORSALIX".
    /// </summary>
    class WebshopTokenResponse
    {
        [JsonProperty("NORSALIX")]
        public InnerToken innerToken { get; set; }
    }

    class InnerToken
    {
        [JsonProperty("CLIENT")]
        public string client { get; set; }

        [JsonProperty("VERSION")]
        public string version { get; set; }

        /// <summary>
        /// Kept as text, not a bool, so any value the server sends is accepted.
        /// </summary>
        [JsonProperty("ISVALID")]
        public string isvalid { get; set; }

        [JsonProperty("TOKEN")]
        public string token { get; set; }

        [JsonProperty("LOCATION")]
        public string location { get; set; }

    }
}
