using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// One driving event of a trip or report summary; the app reads none of its fields yet.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DrivingEventType
    {
    }
}
