/*
 * Base for containers that load data. It adds callback URLs, reload timing, colors, actions to run
 * after a callback, and client and stream data settings to the view container fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public abstract class ContainerDataAware : ViewContainer
    {

        /// <summary>
        /// This parameter takes a string which represents the url from which the 
        /// form receives its data.
        /// </summary>
        [JsonProperty("callback")]
        public string DataUrl { get; set; }
        [JsonProperty("client-callback")]
        public string ClientDataUrl { get; set; }

        /// <summary>
        /// Gives the seconds between reloads. Zero or a negative value turns reloading off through
        /// IsReloadingEnabled.
        /// </summary>
        [JsonProperty("reload-interval")]
        public int ReloadIntervalSeconds { get; set; }

        [JsonProperty("callback-group")]
        public string CallbackGroup { get; set; }

        /// <summary>
        /// Text is black on a white element background unless the JSON gives other hex colors.
        /// </summary>
        [JsonProperty("textbox-textcolor")]
        public string TextBoxTextColor { get; set; } = "#000000";

        [JsonProperty("element-color")]
        public string ElementBackgroundColor { get; set; } = "#ffffff";

        [JsonProperty("actions_on_callback")]
        public List<Dictionary<string, string>> ActionsOnCallback { get; set; }
        [JsonProperty("language")]
        public Dictionary<string, Dictionary<string, string>> Language { get; set; }
        [JsonProperty("textbox-readonly")]
        public bool TextBoxReadOnly { get; set; }

        /// <summary>
        /// FEATURE is used when the JSON has no data-type key.
        /// </summary>
        [JsonProperty(PropertyName ="data-type")]
        public BackendDataType BackendDataType { get; set; } = BackendDataType.FEATURE;
        [JsonProperty("button-style")]
        public ViewStyle ButtonStyle { get; set; }

        [JsonProperty("client-data-config")]
        public ClientDataConfig ClientDataConfig { get; set; }

        [JsonProperty("stream-data-config")]
        public StreamDataConfig StreamDataConfig { get; set; }

        /// <summary>
        /// Virtual, so a subclass can apply its own reload rule. For example, an interval of 30
        /// gives true and an interval of 0 gives false.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsReloadingEnabled => ReloadIntervalSeconds > 0;
    }
}
