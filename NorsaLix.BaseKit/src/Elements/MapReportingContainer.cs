/*
 * Configuration for a reporting map: clustering, selected-device filtering, pin click behaviour, a
 * link plus per-device-group links, the device popup layout, customer and data source ids, the
 * content type, and an initial position and radius. The initial position and radius default to the
 * MapDefaults values. DevicePopup groups three feature sets. FeatureListEntry and
 * PinStatusFeatures each resolve their display strings through the shared language instance and
 * their own i18n tables.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Elements
{
    public class MapReportingContainer : ViewContainer
    {

        [JsonProperty("cluster-markers")]
        public bool ClusterMapMarkers { get; set; }

        [JsonProperty("show-selected-device-only")]
        public bool DisplaySelectedDeviceOnly { get; set; } 

        [JsonProperty("button-click-behaviour")]
        public PinButtonClickBehaviour PinClickBehaviour { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("links-by-device-group")]
        public List<DeviceGroupLink> LinksByDeviceGroup { get; set; }

        [JsonProperty("device-popup")]
        public DevicePopup DevicePopup { get; set; }

        [JsonProperty("customer-uuid")]
        public string CustomerUUID { get; set; }

        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }

        [JsonProperty("map-content-type")]
        public MapContentType MapContent { get; set; }

        [JsonProperty("device-selector-container-id")]
        public String DeviceSelectorContainerId { get; set; }

        [JsonProperty("focus-user-position")]
        public bool FocusUserPosition { get; set; } 

        /// <summary>
        /// Starts at the MapDefaults coordinates, which InitialPositionNotDefault compares against.
        /// </summary>
        [JsonProperty("initial-position")]
        public MapPOI InitialPosition { get; set; } = new MapPOI() { Latitude = MapDefaults.InitialLatitude, Longitude = MapDefaults.InitialLongitude };

        /// <summary>
        /// Starts at the default radius when initial-radius is absent.
        /// </summary>
        [JsonProperty("initial-radius")]
        public double InitialRadius { get; set; } = MapDefaults.RadiusMeters;

        public override Size DefaultSize
        {
            get{
                return DefaultSizes.Map;
            }
        }

        /// <summary>
        /// Returns true only when both latitude and longitude differ from the defaults. For
        /// example, a position that moves only the latitude and keeps the default longitude returns
        /// false. InitialPosition must not be null, which an explicit JSON null would make it.
        /// </summary>
        public bool InitialPositionNotDefault() {
            if (InitialPosition.Latitude != MapDefaults.InitialLatitude && InitialPosition.Longitude != MapDefaults.InitialLongitude) {
                return true;
            }
            return false;
        }




        /// <summary>
        /// livelocation is 0 and trips is 1; numeric JSON values map by this order.
        /// </summary>
        public enum MapContentType
        {
            livelocation, 
            trips
        }


    }

    /// <summary>
    /// Groups the popup options shown for a device: whether to show its image, plus data, location
    /// and pin-status feature settings.
    /// </summary>
    public class DevicePopup
    {

        [JsonProperty("show-device-image")]
        public bool ShowDeviceImage { get; set; }

        [JsonProperty("data-features")]
        public DataFeatures DataFeatures { get; set; }

        [JsonProperty("location-features")]
        public LocationFeatures LocationFeatures { get; set; }

        [JsonProperty("pin-status-features")]
        public PinStatusFeatures PinStatusFeatures { get; set; }

    }

    /// <summary>
    /// Holds an integer read from feature-device-name and the list of feature entries to show.
    /// </summary>
    public class DataFeatures
    {

        [JsonProperty("feature-device-name")]
        public int FeatureDeviceName { get; set; }

        [JsonProperty("feature-list")]
        public List<FeatureListEntry> FeatureList { get; set; }

    }

    /// <summary>
    /// Both values are integers read from the longitude and latitude keys.
    /// </summary>
    public class LocationFeatures
    {

        [JsonProperty("longitude")]
        public int Longitude { get; set; }

        [JsonProperty("latitude")]
        public int Latitude { get; set; }

    }

    /// <summary>
    /// Pin status options for the popup. The status label is localized, and the refresh rate,
    /// feature list and offline colour come from JSON.
    /// </summary>
    public class PinStatusFeatures
    {
        /// <summary>
        /// Set once from Language.Language.Instance in the constructor and used on every read of
        /// DeviceStatusLabel.
        /// </summary>
        protected Language.Language _languageService;
        private string _deviceStatusLabel = string.Empty;
        public PinStatusFeatures()
        {
            _languageService = Language.Language.Instance;
        }

        [JsonProperty("show-status-in-popup")]
        public bool ShowStatusInPopup { get; set; }

        /// <summary>
        /// Stays 10 when the JSON omits device-status-refresh-rate.
        /// </summary>
        [JsonProperty("device-status-refresh-rate")]
        public int DeviceStatusRefreshRate { get; set; } = 10;

		/// <summary>
		/// Starts as an empty list, so it is not null unless the JSON sets it to null.
		/// </summary>
		[JsonProperty("pin-status-feature-list")]
		public List<FeatureListEntry> PinStatusFeatureList { get; set; } = new List<FeatureListEntry>();

		/// <summary>
		/// Reads return the language service's text for device-status-label, built from the raw
		/// label and I18nText, so serialization writes the resolved text.
		/// </summary>
		[JsonProperty("device-status-label")]
		public string DeviceStatusLabel {
			get
            {
                return _languageService.GetText("device-status-label", _deviceStatusLabel, I18nText);
            }
			set
            {
				_deviceStatusLabel = value;
			}
		}


        [JsonProperty("offline-color")]
        public string OfflineColor { get; set; }

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

    }

    /// <summary>
    /// One feature line: an integer value with localized prefix and postfix, a decimal-places
    /// setting, and lists of online-status feature integers and status colours.
    /// </summary>
    public class FeatureListEntry
	{
        protected Language.Language _languageService;
        private string _prefixVal = string.Empty;
        private string _postfixVal = string.Empty;

        public FeatureListEntry()
        {
            _languageService = Language.Language.Instance;
        }

        /// <summary>
        /// -1 when value-decimal-places is absent, the same initial value InputDataType uses for
        /// its decimal limit.
        /// </summary>
        [JsonProperty("value-decimal-places")]
        public int ValueDecimalPlaces { get; set; } = -1;

        /// <summary>
        /// Like FeaturePostfix, this resolves the raw string through the language service with its
        /// own key and I18nText on every read.
        /// </summary>
        [JsonProperty("prefix")]
        public string FeaturePrefix
        {
			get
            {
                return _languageService.GetText("prefix", _prefixVal, I18nText);
            }
			set {
				_prefixVal = value;
			}
		}

		[JsonProperty("value")]
		public int FeatureValue { get; set; }

		[JsonProperty("postfix")]
		public string FeaturePostfix {
			get
            {
                return _languageService.GetText("postfix", _postfixVal, I18nText);
            }
			set
            {
				_postfixVal = value;
			}
		}

        [JsonProperty("i18n")]
        public Dictionary<string, Dictionary<string, string>> I18nText { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Both lists start empty, so code reading them needs no null check unless the JSON
        /// supplies null.
        /// </summary>
        [JsonProperty("online-status-feature-list")]
        public List<int> OnlineStatusFeatureList { get; set; } = new List<int>();


        [JsonProperty("pin-status-color-list")]
        public List<ColorStatus> ColorStatusList { get; set; } = new List<ColorStatus>();

	}

    /// <summary>
    /// Maps a pin status string to a colour, with an integer priority attached.
    /// </summary>
    public class ColorStatus
    {

        [JsonProperty("pin-status")]
        public string PinStatus { get; set;}


        [JsonProperty("color")]
        public string PinColor { get; set; }
        

        [JsonProperty("priority")]
        public int Priority { get; set; }

    }
}
