/*
 * A data-aware select box: its options, a static flag, the name of an enabled callback, and
 * whether more than one option may be chosen. It uses the select default size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class SelectContainer : ContainerDataAware
    {

        public override Size DefaultSize {
            get {
                return DefaultSizes.Select;
            }
        }

        [JsonProperty("options")]
        public List<SelectOption> Options { get; set; }

        [JsonProperty("static")]
        public bool Static { get; set; }

        [JsonProperty("enabled-callback")]
        public string EnabledCallback { get; set; }

        [JsonProperty("multi")]
        public bool IsMultiSelection { get; set; }

    }
}
