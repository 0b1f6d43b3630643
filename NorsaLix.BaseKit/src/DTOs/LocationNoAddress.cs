using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// A location picked during onboarding without a resolved address; the app reads none of its
    /// fields yet.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LocationNoAddress
    {
    }
}
