using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Container
    /// </summary>
    public class ComponentContainer : ContainerDataAware
    {
        /// <summary>
        /// default container size
        /// </summary>
        public override Size DefaultSize
        {
            // Every component container reports DefaultSizes.Container here, while the data grid
            // returns DefaultSizes.Grid, so the two types start at different sizes.
            get => DefaultSizes.Container;
        }
        /// <summary>
        /// ICON collection
        /// </summary>
        [JsonProperty("icons")]
        public Dictionary<string, string> Icons { get; set; }
        /// <summary>
        /// Device group ID
        /// </summary>
        [JsonProperty("devicegroup-id")]
        public int DeviceGroupID { get; internal set; }
        /// <summary>
        /// field filter
        /// </summary>
        [JsonProperty("fields")]
        public Dictionary<string, Dictionary<string, bool>> Fields { get; set; }
        /// <summary>
        /// Container Header Height
        /// </summary>
        [JsonProperty("header-height")]
        public double HeaderHeight { get; set; }
    }
}
