/*
 * Reads a user's profile reply; UserDetailRequest.FromUserDetailResponse assigns most of its
 * fields into an update request. Id, UUID and VerificationStatus are not carried over, and the
 * expiration date stays a string, so it passes through unparsed.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class UserDetailGetResponse : AbstractResponse
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("username")]
        public String UserName { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("default_language")]
        public String DefaultLanguage { get; set; }

        [JsonProperty("firstname")]
        public String FirstName { get; set; }

        [JsonProperty("lastname")]
        public String LastName { get; set; }

        [JsonProperty("timezone")]
        public String TimeZone { get; set; }

        [JsonProperty("mobile_phone_number")]
        public String MobilePhoneNumber { get; set; }

        [JsonProperty("profile_image")]
        public String ProfileImage { get; set; }

        [JsonProperty("password_expiration_date")]
        public String PasswordExpirationDate { get; set; }

        [JsonProperty("uuid")]
        public String UUID { get; set; }

        /// <summary>
        /// Plain text; the code does not limit it to known values.
        /// </summary>
        [JsonProperty("verification_status")]
        public String VerificationStatus { get; set; }
    }
}
