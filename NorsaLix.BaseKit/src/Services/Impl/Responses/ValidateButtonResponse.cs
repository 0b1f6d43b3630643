/*
 * The constructor starts Values empty, so a reply without a "values" key yields an empty
 * dictionary rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ValidateButtonResponse : AbstractResponse
    {
        [JsonProperty("values")]
        public Dictionary<string, string> Values { get; set; }

        public ValidateButtonResponse() : base()
        {
            Values = new Dictionary<string, string>();
        }
    }
}
