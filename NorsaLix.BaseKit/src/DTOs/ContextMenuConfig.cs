/*
 * Menu settings read from JSON. ContextMenuConfig groups the header, navigation, action-menu and
 * grouping settings, and ActionMenu holds one entry for each built-in action. Several flags
 * default to true, so they stay on when the JSON leaves them out. A nested object that is not in
 * the JSON stays null.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class ContextMenuConfig
    {
        [JsonProperty("header-menu")]
        public HeaderMenu HeaderMenu { get; set; }

        [JsonProperty("nav-menu")]
        public NavMenu NavMenu { get; set; }

        [JsonProperty("action-menu")]
        public ActionMenu ActionMenu { get; set; }

        [JsonProperty("grouping-config")]
        public GroupingConfig GroupingConfig { get; set; }

        /// <summary>
        /// Defaults to true, so only an explicit false in the JSON turns the custom menu off.
        /// </summary>
        [JsonProperty("use-custom-menu")]
        public bool UseCustomMenu { get; set; } = true;
    }

    public class HeaderMenu
    {
        [JsonProperty("show-language-box")]
        public bool ShowLanguageBox { get; set; }

        /// <summary>
        /// The user hint shows unless the JSON sets it to false. The language box is hidden unless
        /// the JSON sets it to true.
        /// </summary>
        [JsonProperty("show-user-hint")]
        public bool ShowUserHint { get; set; } = true;
    }

    public class NavMenu
    {
        [JsonProperty("is-active")]
        public bool IsActive { get; set; } = true;
    }

    public class ActionMenu
    {
        [JsonProperty("app-info")]
        public AppInfoEntry AppInfo { get; set; }

        [JsonProperty("refresh-app")]
        public RefreshAppEntry RefreshApp { get; set; }

        [JsonProperty("logout")]
        public LogoutEntry Logout { get; set; }

        [JsonProperty("device-selection")]
        public DeviceSelectionEntry DeviceSelection { get; set; }

        [JsonProperty("cockpit")]
        public CockpitEntry Cockpit { get; set; }

        [JsonProperty("refresh-data")]
        public RefreshDataEntry RefreshData { get; set; }

        [JsonProperty("position-update")]
        public PositionUpdateEntry PositionUpdate { get; set; }

        /// <summary>
        /// Like NavMenu.IsActive, this defaults to true when the key is absent.
        /// </summary>
        [JsonProperty("is-active")]
        public bool IsActive { get; set; } = true;

    }

    /// <summary>
    /// Each of these seven types is an empty subclass, so every action entry carries exactly the
    /// PinToBottom and ShowItem pair.
    /// </summary>
    public class AppInfoEntry : MenuItemEntry { }
    public class RefreshAppEntry : MenuItemEntry { }
    public class LogoutEntry : MenuItemEntry { }
    public class DeviceSelectionEntry : MenuItemEntry { }
    public class CockpitEntry : MenuItemEntry { }
    public class RefreshDataEntry : MenuItemEntry { }
    public class PositionUpdateEntry : MenuItemEntry { }

    /// <summary>
    /// Shared shape of every action-menu entry: an item is shown unless show-item is false, and is
    /// not pinned to the bottom unless pin-to-bottom is true.
    /// </summary>
    public class MenuItemEntry
    {
        [JsonProperty("pin-to-bottom")]
        public bool PinToBottom { get; set; }

        [JsonProperty("show-item")]
        public bool ShowItem { get; set; } = true;
    }

    /// <summary>
    /// Both grouping flags default to false when the JSON leaves them out.
    /// </summary>
    public class GroupingConfig
    {
        [JsonProperty("group-menu-items")]
        public bool GroupMenuItems { get; set; }

        [JsonProperty("group-expandable")]
        public bool GroupExpandable { get; set; }
    }
}
