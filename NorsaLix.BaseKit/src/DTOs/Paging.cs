/*
 * Links to neighbouring pages. Next is parsed as a Uri, while Prev stays an untyped object.
 */
using Newtonsoft.Json;
using System;
namespace NorsaLix.BaseKit.DTOs
{

    public class Paging
    {
        [JsonProperty("next")]
        public Uri Next { get; set; }

        [JsonProperty("prev")]
        public object Prev { get; set; }
    }

}
