/*
 * User profile form configuration. Username, email, first and last name, timezone and phone are
 * FieldDataAttribute entries. It also holds change-password, profile image, device data and a
 * submit button, each null when its JSON key is absent.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class UserDataContainer : ContainerDataAware
    {
        public override Size DefaultSize { get { return DefaultSizes.UserContainer; } }

        [JsonProperty("username")]
        public FieldDataAttribute Username { get; set; }

        [JsonProperty("email")]
        public FieldDataAttribute Email { get; set; }

        [JsonProperty("firstname")]
        public FieldDataAttribute Firstname { get; set; }

        [JsonProperty("lastname")]
        public FieldDataAttribute Lastname { get; set; }

        [JsonProperty("change-password")]
        public ChangePasswordAttribute ChangePassword { get; set; }

        [JsonProperty("timezone")]
        public FieldDataAttribute Timezone { get; set; }

        [JsonProperty("mobile-phone-number")]
        public FieldDataAttribute MobilePhoneNumber { get; set; }

        [JsonProperty("profile-image")]
        public ImageAttribute ProfileImage { get; set; }

        [JsonProperty("device-data")]
        public DeviceDataAttribute DeviceData { get; set; }

        /// <summary>
        /// SubmitAttribute resolves its label and background image by language. It falls back to a
        /// button-sized default when no size is given.
        /// </summary>
        [JsonProperty("submit")]
        public SubmitAttribute Submit { get; set; }
    }
}
