/*
 * A view container that stands in for an unsupported container type, keeping that type's name and
 * using the invalid default size.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class InvalidContainer : ViewContainer
    {

        public override Size DefaultSize
        {
            get
            {
                return DefaultSizes.Invalid;
            }
        }

        public string UnsupportedContainerType { get; set; }

    }
}
