/*
 * Request body for saving a user's profile, with password change fields; FromUserDetailResponse
 * builds it from a fetched UserDetailGetResponse with the password change switched off.
 */
using System;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class UserDetailRequest : AbstractRequest
    {
        [JsonProperty("username")]
        public String UserName { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("change_password")]
        public bool ShouldChangePassword { get; set; }

        [JsonProperty("password")]
        public String Password { get; set; }

        [JsonProperty("password_repeat")]
        public String PasswordRepeat { get; set; }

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

        /// <summary>
        /// Kept as text, as in UserDetailGetResponse, so the date string passes through without
        /// parsing.
        /// </summary>
        [JsonProperty("password_expiration_date")]
        public String PasswordExpirationDate { get; set; }

        /// <summary>
        /// The factory does not set this, so there it stays 0.
        /// </summary>
        [JsonProperty("verification_needed", NullValueHandling = NullValueHandling.Ignore)]
        public int VerificationNeeded { get; set; }

        /// <summary>
        /// Assigns the profile fields from the response one to one, sets ShouldChangePassword to
        /// false and both password fields to empty strings, and leaves out the response's Id, UUID
        /// and VerificationStatus, which have no counterpart here. Throws NullReferenceException
        /// when userData is null.
        /// </summary>
        public static UserDetailRequest FromUserDetailResponse(UserDetailGetResponse userData)
        {
            return new UserDetailRequest()
            {
                UserName = userData.UserName,
                Email = userData.Email,
                ShouldChangePassword = false,
                Password = String.Empty,
                PasswordRepeat = String.Empty,
                DefaultLanguage = userData.DefaultLanguage,
                FirstName = userData.FirstName,
                LastName = userData.LastName,
                TimeZone = userData.TimeZone,
                MobilePhoneNumber = userData.MobilePhoneNumber,
                ProfileImage = userData.ProfileImage,
                PasswordExpirationDate = userData.PasswordExpirationDate,

            };
        }
    }
}
