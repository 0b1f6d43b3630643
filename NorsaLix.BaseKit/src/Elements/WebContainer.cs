/*
 * Web page element configuration: URL, webshop flag, authentication settings and language.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class WebContainer : ContainerDataAware
    {
        [JsonProperty("webpage-url")]
        public string WebPage { get; set; }

        [JsonProperty("is-webshop")]
        public bool IsWebshop { get; set; }

        /// <summary>
        /// Starts as a new object, so it is not null when webshop-auth is absent.
        /// </summary>
        [JsonProperty("webshop-auth")]
        public WebshopAuthentication WebShopAuth { get; set; } = new WebshopAuthentication();

        [JsonProperty("language")]
        public string WebLanguage { get; set; }

        /// <summary>
        /// Each read builds a new 1 by 1 Size.
        /// </summary>
        public override Size DefaultSize { get { return new Size(1,1); } }
    }
}
