/*
 * Feature value extended with a device uid, a status label and code, a pin colour and value, and
 * an integer priority. OptIn with no JsonProperty tags means Json.NET serializes none of its
 * members.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs.Reporting
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapPOIStatusValue : MapPOIFeatureValue
    {
        public string DeviceUid { get; set; }
        public string DeviceStatusLabel { get; set; }
        public string DeviceStatus { get; set; }
        public string PinColor { get; set; }
        public string PinFeatureValue { get; set; }
        public int Priority { get; set; }
    }
}
