/*
 * A base container with a "reset" flag whose default size comes from DefaultSizes.Form.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class FormContainer: BaseContainer
    {
        public FormContainer()
        {
        }

        [JsonProperty("reset")]
        public bool Reset { get; set; }
        public override Size DefaultSize => DefaultSizes.Form;
    }
}
