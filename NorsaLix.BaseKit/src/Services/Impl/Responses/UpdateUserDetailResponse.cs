/*
 * Internal reply shape for a user update that mirrors UserDetailGetResponse with two type
 * differences: default_language is read as an int and password_expiration_date as a DateTime, so
 * those values must convert to these types or Newtonsoft throws. It has no verification_status
 * field.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    [Obsolete("Will be removed soon")]
    class UpdateUserDetailResponse : AbstractResponse
    {
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("username")]
        public String UserName { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("default_language")]
        public int DefaultLanguage { get; set; }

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
        public DateTime PasswordExpirationDate { get; set; }

        [JsonProperty("uuid")]
        public String UUID { get; set; }
    }
}
