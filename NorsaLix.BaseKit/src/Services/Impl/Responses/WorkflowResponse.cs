/*
 * Reads an enabled flag that may arrive under either "enabled" or "data" and resolves the two in
 * IsEnabled.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class WorkflowResponse : AbstractResponse
    {
        [JsonProperty("enabled")]
        public bool? ToggleIsEnabled { get; set; }

        [JsonProperty("data")]
        public bool? DataIsEnabled { get; set; }

        /// <summary>
        /// "enabled" wins when present, then "data", else false; for example enabled false with
        /// data true gives false. JsonIgnore keeps this property out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled {
            get
            {
                if (ToggleIsEnabled.HasValue)
                {
                    return ToggleIsEnabled.Value;
                }
                else if (DataIsEnabled.HasValue)
                {
                    return DataIsEnabled.Value;
                }

                return false;
            }
        }

    }
}
