/*
 * A view container that only supplies the box default size.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NorsaLix.BaseKit.Elements
{
    public class BoxContainer :  ViewContainer
    {
        public override Size DefaultSize => DefaultSizes.Box;
    }
}
