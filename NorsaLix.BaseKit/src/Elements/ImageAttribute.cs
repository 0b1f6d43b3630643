/*
 * A field data attribute that adds a default image string, read from the JSON key default.
 */
using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    public class ImageAttribute : FieldDataAttribute
    {

        [JsonProperty("default")]
        public string DefaultImage { get; set; }

    }
}
