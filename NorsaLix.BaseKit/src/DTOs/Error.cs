/*
 * Error can be filled from JSON through its private constructor or built in code from a code and a
 * description. It maps both the error-code/error-desc keys and the code/field/message keys.
 * ErrorAlertModel is a plain set of title, message and cancel text.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class Error
    {
        [JsonProperty("error-code")]
        public int ErrorCode { get; set; }

        [JsonProperty("error-desc")]
        public string ErrorDescription { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Json.NET uses the parameterless constructor below and fills each property from its own
        /// JSON name.
        /// </summary>
        [JsonConstructor]
        private Error() { }

        /// <summary>
        /// Sets only ErrorCode and ErrorDescription. Code, Field and Message stay at 0 or null.
        /// </summary>
        public Error(int code, string description)
        {
            this.ErrorCode = code;
            this.ErrorDescription = description;
        }
    }

    public class ErrorAlertModel
    {
        public ErrorAlertModel() { }

        public ErrorAlertModel(string title, string message, string cancel)
        {
            Title = title;
            Message = message;
            Cancel = cancel;
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }
    }

}
