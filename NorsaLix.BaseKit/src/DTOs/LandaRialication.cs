/*
 * Json.NET model of one application entry: id, name, description, icon URL, a custom-icon flag
 * with its own URL, and an integer app version. HasCustomIcon and CustomIconUrl are separate
 * fields, and nothing in this type links one to the other.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LandaRialication
    {
        #region Public Properties

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("desc")]
        public string Description { get; set; }
        [JsonProperty("img")]
        public string IconUrl { get; set; }
        [JsonProperty("has-custom-image")]
        public bool HasCustomIcon { get; set; }
        [JsonProperty("custom-img")]
        public string CustomIconUrl { get; set; }

        [JsonProperty("app-version")]
        public int AppVersion { get; set; }

        #endregion
    }
}
