/*
 * A data-bound container that adds nothing but its own default size.
 */
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements
{
    public class AppGrepContainer : ContainerDataAware
    {

        public override Size DefaultSize => DefaultSizes.AppGrep;
    }
}
