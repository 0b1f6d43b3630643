/*
 * Json.NET model of one feature definition: a numeric id, a key, display and special names, a
 * unit, a list of IndicationConfiguration entries, and four booleans for GUI, live, dashboard and
 * dynamic use. Any boolean whose key is missing reads as false.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Feature
    {
        #region Public Properties

        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("specialName")]
        public string SpecialName { get; set; }
        [JsonProperty("unit")]
        public string Unit { get; set; }
        /// <summary>
        /// This property has no initializer, so it stays null when indicationConfigurations is
        /// absent, and readers must check it before iterating.
        /// </summary>
        [JsonProperty("indicationConfigurations")]
        public List<IndicationConfiguration> IndicationConfigurations { get; set; }
        [JsonProperty("showOnGui")]
        public bool ShowOnGui { get; set; }
        [JsonProperty("live")]
        public bool Live { get; set; }
        [JsonProperty("displayOnDashboard")]
        public bool DisplayOnDashboard { get; set; }
        [JsonProperty("dynamicValue")]
        public bool DynamicValue { get; set; }

        #endregion
    }
}
