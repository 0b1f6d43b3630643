/*
 * Plain model of one coordinate pair tagged with its trip id.
 */
namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class TripPointDTO
    {
        public string TripId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
