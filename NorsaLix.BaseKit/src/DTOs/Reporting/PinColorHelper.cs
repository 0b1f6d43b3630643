/*
 * Plain model linking a feature id and a device uuid to a pin colour, a status and an integer
 * priority.
 */
namespace NorsaLix.BaseKit.DTOs.Reporting
{
    public class PinColorHelper
    {
        public int FeatureID { get; set; }
        public string DeviceUUID { get; set; }
        public string PinColor { get; set; }
        public string PinStatus { get; set; }
        public int Priority { get; set; }
    }
}
