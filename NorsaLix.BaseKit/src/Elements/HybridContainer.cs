/*
 * An internal data-aware container that holds a web page URL read from hybrid-webpage-url and
 * reports a fixed 1-by-1 default size.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    internal class HybridContainer : ContainerDataAware
    {

        [JsonProperty("hybrid-webpage-url")]
        public string WebPage { get; set; }

       public override Size DefaultSize => new Size(1,1);
       
    }
}
