/*
 * Holds a separator style string set in code; its one property is JsonIgnore, so JSON neither
 * reads nor writes it.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ContextMenuStyle
    {
        #region Public Properties

        [JsonIgnore]
        public string SeparatorStyle { get; set; }

        #endregion
    }
}
