/*
 * An image attribute extended with a callback name, read from image-data-callback.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ImageDataAttribute : ImageAttribute
    {

        [JsonProperty("image-data-callback")]
        public string Callback { get; set; }
        

    }
}
