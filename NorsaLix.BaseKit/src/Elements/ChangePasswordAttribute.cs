/*
 * A field attribute that adds the labels for a new password and its repeated entry.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class ChangePasswordAttribute : FieldDataAttribute
    {
        [JsonProperty("password-label")]
        public string PasswordLabel { get; set; }
        [JsonProperty("repeat-password-label")]
        public string RepeatPasswordLabel { get; set; }
    }
}
