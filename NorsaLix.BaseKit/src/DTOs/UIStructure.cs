/*
 * Json.NET model of GUI content: a list of view containers, the main menu, a context menu style
 * and a no-device message. Root picks the top container out of the list.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UIStructure
    {
        #region Public Properties

        [JsonProperty("containers")]
        public List<ViewContainer> Elements { get; set; }

        [JsonIgnore]
        public BaseContainer Root
        {
            get
            {
                // A missing or empty Elements list gives null. Otherwise Root returns the first
                // element whose type is "container" as a BaseContainer, or null if that element is
                // not one; later matches are never checked, and null also results when nothing
                // matches.
                if (Elements == null || Elements.Count <= 0)
                    return null;
                foreach (var viewContainerAbstract in Elements.Where(b => b.ContainerType == "container"))
                {
                    return viewContainerAbstract as BaseContainer;
                }

                return null;
            }
        }

        [JsonProperty("main-menu")]
        public MainMenu MainMenu { get; set; }

        [JsonProperty("context-menu-style")]
        public ContextMenuStyle ContextMenuStyle { get; set; }

        [JsonProperty("no-device-message")]
        public string NoDeviceMessage { get; set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// The default keeps ContextMenuStyle non-null when the JSON lacks context-menu-style.
        /// </summary>
        public UIStructure()
        {
            ContextMenuStyle = new ContextMenuStyle();
        }

        #endregion
    }
}
