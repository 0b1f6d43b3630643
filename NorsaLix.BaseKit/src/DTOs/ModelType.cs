/*
 * Json.NET model holding one string read from the model_type key.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ModelType
    {
        #region Public Properties

        [JsonProperty
            ("model_type")]

        public string ModelTypeVersion { get; set; }

        #endregion
    }

}
