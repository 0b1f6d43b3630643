/*
 * Json.NET root of a UI description: the GUI content structure, actions, background sender
 * settings, an orientation flag, device selection URLs and additional config.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UIBase
    {
        #region Public Properties

        [JsonProperty("gui-content")]
        public UIStructure UIStructure { get; set; }

        [JsonProperty("actions")]
        public Actions Actions { get; set; }

        [JsonProperty("backgroundsender")]
        public BackgroundSenderConfig BackgroundSenderConfig { get; set; }

        [JsonProperty("is-portrait")]
        public bool IsPortrait { get; set; }

        [JsonProperty("device-selection")]
        public DeviceSelection DeviceSelection { get; set; }

        /// <summary>
        /// The initializer keeps AdditionalConfig non-null even when the JSON lacks
        /// additional-config.
        /// </summary>
        [JsonProperty("additional-config")]
        public AdditionalConfig AdditionalConfig { get; set; } = new AdditionalConfig();

        #endregion

        #region Public Constructors

        /// <summary>
        /// These defaults apply when keys are missing. Portrait is true, and device selection gets
        /// relative URLs whose {devicegroup-id} placeholder stays as literal text in this type.
        /// </summary>
        public UIBase()
        {
            IsPortrait = true;
            DeviceSelection = new DeviceSelection()
            {
                DeviceUrl = "m_controldata/api/v1/devicegroups/{devicegroup-id}/devices/",
                GroupUrl = "m_controldata/api/v1/devicegroups/"
            };
        }

        #endregion
    }
}
