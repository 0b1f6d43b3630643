using Newtonsoft.Json;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DataAccess.DataSources;
using NorsaLix.BaseKit.DataAccess;
using NorsaLix.BaseKit.Elements.DataStyling;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Field attribute that adds a fallback image read from the "default" key.
    /// </summary>
    public class ImageAttribute : FieldDataAttribute
    {

        [JsonProperty("default")]
        public string DefaultImage { get; set; }

    }
}
