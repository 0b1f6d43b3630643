/*
 * An internal data-aware container (the class has no access modifier) holding a plain image URL,
 * the same range-based ImageCondidion list that ImageContainer uses, and a fade flag. It borrows
 * the text default size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    class ImageDataContainer : ContainerDataAware
    {
        public override Size DefaultSize {
            get {
                return DefaultSizes.Text;
            }
        }

        [JsonProperty("img")]
        public string Url { get; set; }

        [JsonProperty("conditions")]
        public List<ImageCondidion> Condition { get; set; }

        [JsonProperty("fade-enabled")]
        public bool FadeEnabled { get; set; }

    }
}
