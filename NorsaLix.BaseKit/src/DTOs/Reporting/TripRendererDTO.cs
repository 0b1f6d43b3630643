/*
 * Plain model for drawing a trip: its points, a colour string and a width that defaults to 10.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class TripRendererDTO
    {
        public string TripId { get; set; }
        public List<MapPoint> Points { get; set; }
        public string Color { get; set; }
        public float Width { get; set; } = 10f;
    }
}
