/*
 * Json.NET model summarising driving data for one driver id: a float mileage total, an event
 * count, per-type event details and a list of Trip entries. TotalEventCount is taken as sent and
 * is not computed from the lists.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DrivingReportSummary
    {
        #region Public Properties

        [JsonProperty("driverId")]
        public string DriverId { get; set; }
        [JsonProperty("totalMileageInKm")]
        public float TotalMileageInKm { get; set; }
        [JsonProperty("totalEventCount")]
        public int TotalEventCount { get; set; }
        [JsonProperty("eventDetails")]
        public List<DrivingEventType> EventDetails { get; set; }
        [JsonProperty("trips")]
        public List<Trip> Trips { get; set; }

        #endregion
    }
}
