/*
 * Sends a list of SelectOption items; the constructor starts it empty, so it serializes as [] when
 * nothing is added.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class SelectRequest : AbstractRequest
    {
        [JsonProperty("options")]
        public List<SelectOption> Options { get; set; }

        public SelectRequest()
        {
            Options = new List<SelectOption>();
        }
    }
}
