using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Free-form device data posted with CUDataPost; the app sets none of its fields yet.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomDeviceJson
    {
    }
}
