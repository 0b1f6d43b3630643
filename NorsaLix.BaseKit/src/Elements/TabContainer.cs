/*
 * Container configuration for a tabbed view. It holds a list of Tabs entries, string settings for
 * the selection indicator, header position and tab background, and a flag for bottom navigation.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class TabContainer : BaseContainer
    {
        [JsonProperty("tabs")]
        public List<Tabs> Tabs { get; set; }


        [JsonProperty("selection-indicator-mode")]
        public string SelectionIndicatorMode { get; set; }

        [JsonProperty("selection-indicator-color")]
        public string SelectionIndicatorColor { get; set; }

        [JsonProperty("tab-header-position")]
        public string TabHeaderPosition { get; set; }

        [JsonProperty("is-bottom-navigation-container")]
        public bool IsBottomNavigationContainer { get; set; }

        [JsonProperty("tab-background-color")]
        public string TabBackgroundColor { get; set; }

        public TabContainer()
        {
            // Starts with an empty list, so Tabs is not null when the JSON has no tabs key.
            Tabs = new List<Tabs>();
        }
    }
}
