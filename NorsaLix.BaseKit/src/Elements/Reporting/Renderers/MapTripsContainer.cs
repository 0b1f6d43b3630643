using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    /// <summary>
    /// Map trips container.
    /// </summary>
    public class MapTripsContainer : ViewContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapTripsContainer"/> class.
        /// </summary>
        public MapTripsContainer()
        {
        }

        /// <summary>
        /// Gets or sets the color of the trip line.
        /// </summary>
        /// <value>The color of the trip line.</value>
        [JsonProperty("trip-line-color")]
        public string TripLineColor { get; set; }

		/// <summary>
		/// (Optional) The maximum amount of trips to display in the map (legacy: result-max-count)
		/// </summary>
		[JsonProperty("result-max-count")]
		public int ResultMaxCount { get; set; } = 5000;

		/// <summary>
		/// (Legacy) The page size for http backend data requests, if 0 no paging will be done
		/// </summary>
		/// <value>The size of the page.</value>
		[JsonProperty("results-per-page")]
		public int ResultsPerPage { get; set; } = 1000;

		

		/// <summary>
		/// Gets or sets the selector container identifier.
		/// </summary>
		/// <value>The selector container identifier.</value>
		[JsonProperty("selector-container-id")]
		public string SelectorContainerId { get; set; }

		/// <summary>
		/// (Optional) To save PNG map snapshots of each individual trip.
		/// </summary>
		[JsonProperty("should-take-snapshots")]
		public bool ShouldTakeSnapshots { get; set; }

		/// <summary>
		/// (Optional) Allows customizing which columns are handled into which trip selection parameters
		/// </summary>
		[JsonProperty("map-trips-columns")]
		public MapTripsColumnNames MapTripsColumnNames { get; set; }

        /// <summary>
        /// Override of the default size of a <see cref="MapTripsContainer"/>
        /// </summary>
        /// <value>The size of the default.</value>
        public override Size DefaultSize
        {
            // Uses the map default size, unlike the selector and table containers.
            get
            {
                return DefaultSizes.Map;
            }
        }
    }

    /// <summary>
    /// (Optional) Allows customizing which columns are handled into which trip selection parameters
    /// </summary>
    public class MapTripsColumnNames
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

    /// <summary>
    /// Map trips share container.
    /// </summary>
    public class MapTripsShareContainer : MapTripsContainer
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="MapTripsShareContainer"/> class.
		/// </summary>
		public MapTripsShareContainer()
		{
		}

		/// <summary>
		/// (Optional) URL to a header image
		/// </summary>
		[JsonProperty("header-img-url")]
		public string HeaderImageUrl { get; set; } = "";

        /// <summary>
        /// (Optional) Hex color for the map share header
        /// </summary>
        [JsonProperty("header-background-color")]
        public string HeaderBackgroundColor { get; set; }

        /// <summary>
        /// (Optional) Hex color for the map share header text
        /// </summary>
        [JsonProperty("header-text-color")]
        public string HeaderTextColor { get; set; }

	}
}
