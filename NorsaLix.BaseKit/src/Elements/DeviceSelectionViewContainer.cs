/*
 * Settings for a device selection view read from JSON: a root node, which root device groups to
 * show, refresh and multi-selection flags, several texts and a style. Only the search hint and
 * search help go through the language service; the refresh and nothing-found texts are returned as
 * stored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class DeviceSelectionViewContainer : ContainerBase
    {
        /// <summary>
        /// Stays -1 when the JSON has no "root-node", since Json.NET leaves initializer values of
        /// missing properties in place.
        /// </summary>
        [JsonProperty("root-node")]
        public long RootNode { get; set; } = -1;

        [JsonProperty("displayed-root-device-groups")]
        public List<long> DisplayedRootDeviceGroups { get; set; }

        [JsonProperty("show-empty-device-group")]
        public bool ShowEmptyDeviceGroups { get; set; }

        /// <summary>
        /// Refreshing is on by default, and only an explicit false in the JSON turns it off.
        /// </summary>
        [JsonProperty("can-refresh")]
        public bool CanRefresh { get; set; } = true;
        
        [JsonProperty("is-multiple-device-selection")]
        public bool IsMultipleDeviceSelection { get; set; }

        [JsonProperty("refresh-button-text")]
        public string RefreshButtonText { get; set; }

        [JsonProperty("nothing-found-text")]
        public string NothingFoundText { get; set; }

        private string _searchHintVal=string.Empty;

        [JsonProperty("search-hint-text")]
        public string SearchHint
        {
            // Like SearchHelp, this passes its key, the stored value and I18nText to GetText with
            // no fourth argument, and returns that result.
            get => _languageService.GetText("search-hint-text", _searchHintVal, I18nText);
            set => _searchHintVal = value;
        }

        private string _searchHelpVal = string.Empty;

        [JsonProperty("search-help-text")]
        public string SearchHelp
        {
            get => _languageService.GetText("search-help-text", _searchHelpVal, I18nText);
            set => _searchHelpVal = value;
        }
        /// <summary>
        /// Starts empty so both text getters have a map to pass when the JSON has no "i18n".
        /// </summary>
        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } =
            new Dictionary<string, Dictionary<string, string>>();

        [JsonProperty("style")]
        public DeviceSelectionPageContainerStyle Style { get; set; }

    }
}
