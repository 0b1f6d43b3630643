/*
 * Internal Json.NET model of a unit record: onboard and unit ids, a uuid, an enabled flag, a
 * numeric id, a mobile number, a description, a type id and a name.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    /// <summary>
    /// Without a JsonObject attribute, Json.NET uses opt-out, so every public property is
    /// serialized and JsonProperty only renames it.
    /// </summary>
    internal class Tcu
    {
        #region Public Properties

        [JsonProperty("tcu_onboard_id")]
        public string TcuOnBoardId { get; set; }

        [JsonProperty("tcu_id")]
        public string TcuId { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("mobile_number")]
        public string MobileNumber { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("tcu_type_id")]
        public int TcuTypeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion
    }
}
