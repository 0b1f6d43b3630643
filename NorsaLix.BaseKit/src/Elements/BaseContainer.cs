/*
 * A plain view container whose only addition is the generic container default size.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class BaseContainer : ViewContainer
    {
        public override Size DefaultSize => DefaultSizes.Container;
    }
}
