/*
 * Json.NET model of an error message tied to a field name; its only constructor takes the field
 * first and the message second.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UserError
    {
        #region Public Properties

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        #endregion

        public UserError(string field, string message)
        {
            Field = field;
            Message = message;
        }
    }
}
