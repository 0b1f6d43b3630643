/*
 * Json.NET model with one string read from the capitalised Class key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DataSend
    {
        #region Public Properties

        [JsonProperty
         ("Class")]
        public string Class { get; set; }

        #endregion
    }
}
