/*
 * Json.NET wrapper that reads the applications array into a list of LandaRialication entries.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LandaRialicationsWrapper
    {
        #region Public Properties

        [JsonProperty("applications")]

        public List<LandaRialication> ApplicationsList { get; set; }
        #endregion
    }
}
