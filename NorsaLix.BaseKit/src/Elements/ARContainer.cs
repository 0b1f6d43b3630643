using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// Maps AR target names to the containers shown for them.
    /// </summary>
    public class ARContainer : BaseContainer
    {
        /// <summary>
        /// Dictionary that contains AR targets and their according mappings to other containers.
        /// </summary>
        [JsonProperty("mapping")]
        public Dictionary<string, TrackableConfig> TargetToChildrenMapping { get; set; }
        /// <summary>
        /// Url to an xml file with parameters about the AR target images.
        /// </summary>
        [JsonProperty("data-url-xml")]
        public string DataUrlXml { get; set; }
        /// <summary>
        /// Url to the data model for the AR target images.
        /// </summary>
        [JsonProperty("data-url-dat")]
        public string DataUrlDat { get; set; }

        /// <summary>
        /// Taken from DefaultSizes, not from JSON.
        /// </summary>
        [JsonIgnore]
        public override Size DefaultSize => DefaultSizes.ARContainer;

        public ARContainer()
        {
            // Non-null when "mapping" is absent. An explicit JSON null still replaces it with
            // null.
            TargetToChildrenMapping = new Dictionary<string, TrackableConfig>();
        }

    }
}
