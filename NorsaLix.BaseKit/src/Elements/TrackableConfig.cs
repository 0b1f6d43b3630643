/*
 * Maps the JSON keys id, key, value and cursor-img onto a view id, a workflow key and value, and a
 * cursor image.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class TrackableConfig
    {
        [JsonProperty("id")]
        public string ViewId { get; set; }

        [JsonProperty("key")]
        public string WorkflowKey { get; set; }

        [JsonProperty("value")]
        public string WorkflowValue { get; set; }

        [JsonProperty("cursor-img")]
        public string CursorImage { get; set; }



        public TrackableConfig()
        {

        }

        /// <summary>
        /// Fills the three identifying strings; CursorImage stays null until set separately.
        /// </summary>
        public TrackableConfig(string viewId, string workflowKey, string workflowValue)
        {
            this.ViewId = viewId;
            this.WorkflowKey = workflowKey;
            this.WorkflowValue = workflowValue;

        }


    }
}
