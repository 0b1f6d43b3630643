/*
 * Json.NET model holding one password string read from the device_password key.
 */
using Newtonsoft.Json;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Options
    {
        #region Public Properties

        [JsonProperty("device_password")]
        public string DevPassword { get; set; }

        #endregion
    }
}
