/*
 * Reporting configuration read from JSON. GenericReportingDevice sets up device selection: default
 * devices and groups, callback URLs for groups, devices and search, and UI captions with English
 * defaults. GenericReportingTime sets up time-based loading: callback URL, feature ids, time
 * window, reload interval, toggles and visibility flags. Trip options are nested in
 * GenericReportingTrips. Nothing in this file reads or checks the values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.DTOs
{
    public class GenericReportingDevice
    {

        #region Config

        [JsonProperty("device-selection")]
        public DeviceSelectionViewContainer DeviceSelectionView { get; set; }

        /// <summary>
        /// Defaults to an empty array, so callers can enumerate it even when the JSON leaves the
        /// key out. DeviceGroups works the same way.
        /// </summary>
        [JsonProperty("default-devices")]
        public string[] DefaultDevices { get; set; } = new string[] { };

        [JsonProperty("device-groups")]
        public long[] DeviceGroups { get; set; } = new long[] { };

        [JsonProperty("callback-devicegroup")]
        public string CallbackUrlDeviceGroup { get; set; }

        [JsonProperty("callback-devices-by-group")]
        public string CallbackUrlDevicesByGroup { get; set; }

        /// <summary>
        /// Captions default to English text and are replaced only when the JSON supplies their key.
        /// </summary>
        [JsonProperty("devices-text")]
        public string DevicesText { get; set; } = "Devices";

        [JsonProperty("all-text")]
        public string AllText { get; set; } = "All";

        [JsonProperty("groups-text")]
        public string GroupsText { get; set; } = "Groups";

        [JsonProperty("search-text")]
        public string SearchText { get; set; } = "Search";

        [JsonProperty("callback-device-search")]
        public string CallbackUrlDeviceSearch { get; set; }

        [JsonProperty("selected-text")]
        public string SelectedText { get; set; } = "Selected";

        /// <summary>
        /// The setter is internal, so code outside this assembly can read the value but not set it.
        /// Json.NET still fills it, because the property carries JsonProperty.
        /// </summary>
        [JsonProperty("show-group-selector")]
        public bool ShowGroupSelector { get; internal set; }
    }

    #endregion

    public class GenericReportingTime
    {
        [JsonProperty("callback-url")]
        public string CallbackUrl { get; set; }

        [JsonProperty("pos-feature")]
        public int PosFeature { get; set; }

        [JsonProperty("data-features")]
        public int[] DataFeatures { get; set; }

        [JsonProperty("features")]
        public Dictionary<string, Feature> Features { get; set; }

        /// <summary>
        /// Start and end stay strings, and nothing in this class parses them into timestamps or
        /// dates.
        /// </summary>
        [JsonProperty("start-ts")]
        public string FromTimeStamp { get; set; }

        [JsonProperty("end-ts")]
        public string ToTimeStamp { get; set; }

        /// <summary>
        /// Stays 0 when the key is absent.
        /// </summary>
        [JsonProperty("interval")]
        public int ReloadInterval { get; set; }

        [JsonProperty("event-toggle-text")]
        public string EventToggleText { get; set; }

        [JsonProperty("time-toggle-text")]
        public string TimeToggleText { get; set; }

        [JsonProperty("default-toggle")]
        public string DefaultToggle { get; set; }

        [JsonProperty("toggles-visible")]
        public bool TogglesVisible { get; set; }

        /// <summary>
        /// Manual is 0, so a default-initialized TimeFrame value is Manual.
        /// </summary>
        public enum TimeFrame
        {
            Manual = 0,
            LastHour = 1,
            Today = 2,
            Yesterday = 3,
        }

        [JsonProperty("possible-timeframes")]
        public string[] PossibleTimeFrames { get; set; }

        [JsonProperty("timeframes-visible")]
        public bool TimeFrameVisible { get; set; }

        [JsonProperty("default-timeframe")]
        public string DefaultTimeFrame { get; set; }

        [JsonProperty("timeselector-visible")]
        public bool TimeSelectorVisible { get; set; }

        [JsonProperty("showtracks-visible")]
        public bool ShowTracksVisible { get; set; }

        [JsonProperty("autoupdate-visible")]
        public bool AutoUpdateVisible { get; set; }

        [JsonProperty("tripspicker-visible")]
        public bool TripsPickerVisible { get; set; }

        [JsonProperty("from-label")]
        public string FromLabel { get; set; }

        [JsonProperty("until-label")]
        public string ToLabel { get; set; }

        [JsonProperty("until-disabled-text")]
        public string ToDisabledText { get; set; }

        /// <summary>
        /// Stays null when the JSON has no trip-options key.
        /// </summary>
        [JsonProperty("trip-options")]
        public GenericReportingTrips GenericReportingTrips { get; set; }


    }

    public class GenericReportingTrips
    {

        [JsonProperty("default")]
        public string Default { get; set; }

        [JsonProperty("select-all")]
        public bool SelectAllEnabled { get; set; }

        [JsonProperty("prevent-reload")]
        public bool PreventReload { get; set; }

        [JsonProperty("trips")]
        public List<GenericReportingTrip> Trips { get; set; }

        /// <summary>
        /// Default starts as "0" and Trips as an empty list, so both have values when the JSON
        /// leaves them out.
        /// </summary>
        public GenericReportingTrips()
        {
            Default = "0";
            Trips = new List<GenericReportingTrip>();
        }
    }
}
