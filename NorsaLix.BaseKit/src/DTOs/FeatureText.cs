using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Shows Text when the features listed in FeatureIds apply.
    /// </summary>
    public class FeatureText
    {
        //nutzt diese Feature Indices fuer die Bestimmung des zu zeigenden Textes
        //Diese muessen in diesem Fall (FeatureEnum = FeatureText) alle zwingend
        //im ListenTyp Simple Count=1 vorhanden sein

        [JsonProperty("features-ids")]
        public List<int> FeatureIds { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
