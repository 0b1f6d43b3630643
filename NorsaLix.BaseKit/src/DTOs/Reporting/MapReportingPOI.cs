/*
 * Reporting map pin built on MapPoint. The title, details, icon and device name come from JSON,
 * while the marker colours, the update and popup flags and both feature lists are set only in
 * code, since OptIn skips them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapReportingPOI : MapPoint
    {
        #region Public Properties

        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("details")]
        public string Details { get; set; }
        [JsonProperty("icon")]
        public string IconUrl { get; set; }
        [JsonProperty("name")]
        public string DeviceName { get; set; }
        public string MarkerColor { get; set; }
        public bool isUpdatedPosition { get; set; }
        public bool isUpdatedStatus { get; set; }
        public bool ShowStatusInPopup { get; set; }
        public bool IsPopupOpen { get; set; }
        public string PinOfflineColor { get; set; }

        #endregion

        /// <summary>
        /// Both lists start empty, so callers can add to them without a null check.
        /// </summary>
        public List<MapPOIFeatureValue> FeatureList { get; set; } = new List<MapPOIFeatureValue>();
        public List<MapPOIStatusValue> StatusFeatureList { get; set; } = new List<MapPOIStatusValue>();

        #region Public Methods

        /// <summary>
        /// Copies only Id and the coordinates; the feature lists start empty and every other member
        /// keeps its default.
        /// </summary>
        public static MapReportingPOI FromMapPoint(MapPoint mapPoint)
        {
            return new MapReportingPOI()
            {
                Id = mapPoint.Id,
                Latitude = mapPoint.Latitude,
                Longitude = mapPoint.Longitude,
            };
        }
        #endregion
    }
}
