/*
 * Plain model of a selectable trip for one device, with start and end timestamps, its points, a
 * string duration and a mileage that may be null. The selection flag starts false.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class TripSelectorDTO
    {
        public string TripId { get; set; }
        public string DeviceUid { get; set; }
        public double? Mileage { get; set; }
        public string Duration { get; set; }
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }
        public List<MapPoint> Points { get; set; }
        public bool IsSelected { get; set; }
    }
}
