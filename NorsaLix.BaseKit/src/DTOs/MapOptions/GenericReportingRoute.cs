/*
 * Plain model of a named route for one device, bounded by long start and end timestamps.
 */
namespace NorsaLix.BaseKit.DTOs.MapOptions
{
    public class GenericReportingRoute
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }
    }
}
