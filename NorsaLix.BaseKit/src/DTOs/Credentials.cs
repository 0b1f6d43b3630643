using Newtonsoft.Json;
using System;
using System.Text;

namespace NorsaLix.BaseKit.DTOs
{
    public class Credentials
    {
        /// <summary>
        /// Username. E.g. "superuser".
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Company credentials.
        /// </summary>
        [JsonProperty("company_key")]
        public string CompanyKey { get; set; }

        /// <summary>
        /// Username and password, base64 encoded, like when adding a authorization header.
        /// </summary>
        [JsonIgnore]
        public string BasicAuthCredentials
        {
            get
            {
                // A null UserName or Password concatenates as empty text, so the result is still
                // built, for example ":secret" encoded.
                var unencoded = UserName + ":" + Password;
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(unencoded));
            }
        }
    }
}
