/*
 * A view container that takes DefaultSizes.Container as its default size and adds nothing else.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class DocumentContainer:ViewContainer
    {
        public override Size DefaultSize => DefaultSizes.Container;

        public DocumentContainer()
        {
        }
    }
}
