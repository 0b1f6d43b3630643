using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements.Reporting.Selectors
{
    /// <summary>
    /// Trips selector container.
    /// </summary>
    public class TripsSelectorContainer : ViewContainer
    {
		/// <summary>
		/// (Legacy) The maximum amount of trips to display in the trips-selector table.
		/// </summary>
		[JsonProperty("result-max-count")]
		public int ResultMaxCount { get; set; } = 10;

        /// <summary>
        /// The datasource UUID from which to read the trip data.
        /// </summary>
        [JsonProperty("datasource-uuid")]
        public string DatasourceUUID { get; set; }

        /// <summary>
        /// (Optional) From which local timestamp converted to UTC to load the trips.
        /// </summary>
        [JsonProperty("from-ts")]
        public string FromTimeStamp { get; set; }

        /// <summary>
        /// (Optional) (Testing JSON construct) LocaL timestamp as formatted string, or timestamp 0 for dynamic resolving. Requiers local DATE-TIME format. Should be resolvable by C# DateTime.Parse
        /// </summary>
        [JsonProperty("last-ts")]
        public string LastTimeStamp { get; set; }

        /// <summary>
        /// (Optional) Flag indicating if all selected trips should be kept selected between reloading data.
        /// </summary>
        [JsonProperty("keep-trips-selected")]
        public bool KeepTripsSelected { get; set; }

        /// <summary>
        /// (Optional) Title on the trips counter
        /// </summary>
        [JsonProperty("counter-title")]
        public string CounterTitle { get; set; }

		/// <summary>
		/// (Optional) Allows customizing which columns are handled into which trip selection parameters
		/// </summary>
		[JsonProperty("trips-selection-columns")]
		public TripSelectionColumnNames TripsSelectionColumns { get; set; }

        /// <summary>
        /// Override of the default size of a <see cref="TripsSelectorContainer"/>
        /// </summary>
        /// <value>The size of the default.</value>
        public override Size DefaultSize
        {
            // Same default size as DevicesSelectorContainer, taken from
            // DefaultSizes.SelectorContainer.
            get
            {
                return DefaultSizes.SelectorContainer;
            }
        }
    }

	/// <summary>
	/// (Optional) Allows customizing which columns are handled into which trip selection parameters
	/// in the <see cref="TripsSelectorContainer"/>
	/// </summary>
	public class TripSelectionColumnNames
	{
		/// <summary>
		/// Name of the column to which the trip-id parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("trip-id")]
		public string TripId { get; set; } = "trip_id";

		/// <summary>
		/// Name of the column to which the device_uid parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("device-uid")]
		public string DeviceUid { get; set; } = "device_uid";

		/// <summary>
		/// Name of the column to which the start_ts parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("start-timestamp")]
		public string StartTimestamp { get; set; } = "start_ts";

		/// <summary>
		/// Name of the column to which the end_ts parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("end-timestamp")]
		public string EndTimestamp { get; set; } = "end_ts";

		/// <summary>
		/// Name of the column to which the trip_duration parameter maps to.
		/// </summary>
		[JsonProperty("duration")]
		public string Duration { get; set; } = "trip_duration";

		/// <summary>
		/// Name of the column to which the trip_mileage parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("mileage")]
		public string Mileage { get; set; } = "trip_mileage";

		/// <summary>
		/// Name of the column to which the latitude_feature parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("latitude_feature")]
		public string Latitude { get; set; } = "latitude_feature";

		/// <summary>
		/// Name of the column to which the longitude_feature parameter maps to.
		/// This parameter is mandatory.
		/// </summary>
		[JsonProperty("longitude_feature")]
		public string Longitude { get; set; } = "longitude_feature";
	}
}
