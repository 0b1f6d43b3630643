/*
 * Toggle element configuration: status, enabled and read-only flags, on and off images, action
 * lists for each state, and a TextInfoToggle label. The obsolete Text property is a shortcut onto
 * TextInfo.TextOn.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class ToggleContainer : ContainerDataAware
    {
        public override Size DefaultSize { get { return DefaultSizes.Toggle; } }

        [JsonProperty("text")]
        [Obsolete("Use TextInfoToggle instead")]
        public string Text
        {
            get
            {
                // Returns null only when TextInfo has been set to null.
                if (this.TextInfo != null)
                    return this.TextInfo.TextOn;
                return null;
            }
            set
            {
                // Recreates TextInfo with Right position if it was nulled. If the JSON carries
                // text-info after text, that object replaces this one and the text set here is
                // lost.
                if (this.TextInfo == null)
                    this.TextInfo = new TextInfoToggle() { RelativePosition = RelativePosition.Right };
                this.TextInfo.TextOn = value;
            }
        }

        [JsonProperty("images")]
        public ToggleImages Images { get; set; }

        /// <summary>
        /// True by default, and a JSON null leaves it true.
        /// </summary>
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool Enabled { get; set; } = true;

        [JsonProperty("toggle-status", NullValueHandling = NullValueHandling.Ignore)]
        public bool ToggleStatus { get; set; }

        [JsonProperty("text-info")]
        public TextInfoToggle TextInfo { get; set; }

        [JsonProperty("readonly", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsReadOnly { get; set; }


        [JsonProperty("actions_set_true")]
        public List<Dictionary<String, String>> ActionsSetTrue { get; set; }

        [JsonProperty("actions_set_false")]
        public List<Dictionary<String, String>> ActionsSetFalse { get; set; }

        public ToggleContainer() {
            this.TextInfo = new TextInfoToggle() { RelativePosition = RelativePosition.Right };
        }
    }
}
