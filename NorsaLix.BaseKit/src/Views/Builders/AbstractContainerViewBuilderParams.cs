/*
 * Adds the enclosing container to the builder params, for style inheritance and parent-relative
 * sizing.
 */
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Reporting;

namespace NorsaLix.BaseKit.Views.Builders
{
    public class AbstractContainerViewBuilderParams: ContainerViewBuilderParams<ViewContainer>
    {
        public ViewContainer ParentContainer { get; set; }

        public AbstractContainerViewBuilderParams(): base()
        {
        }
    }
}
