using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.CostCenters.Contacts
{
    /// <summary>
    /// One page of contacts; Count is the total over all pages.
    /// </summary>
    public class GetContactsResponse : AbstractResponse
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("results")]
        public List<Result> Results { get; set; } = new List<Result>();

        public class Result
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }
    }
}
