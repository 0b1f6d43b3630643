/*
 * Internal Json.NET model that extends AbstractResponse with untyped rows and columns arrays;
 * Json.NET fills object-typed elements with JToken instances or primitive values.
 */
using Newtonsoft.Json;

using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class GeneralJsonResponse : AbstractResponse
    {
        #region Public Properties

        [JsonProperty("rows")]
        public object[] rows { get; set; }

        [JsonProperty("columns")]
        public object[] columns { get; set; }

        #endregion
    }
}
