/*
 * Json.NET model of one indication setting: a float threshold, an integer colour and a list of
 * ColorRange entries. It is nested inside Feature.IndicationConfigurations.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class IndicationConfiguration
    {
        #region Public Properties

        [JsonProperty("threshold")]
        public float Threshold { get; set; }

        [JsonProperty("color")]
        public int Color { get; set; }

        [JsonProperty("ranges")]
        public List<ColorRange> Ranges { get; set; }

        #endregion
    }
}
