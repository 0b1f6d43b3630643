/*
 * Builds an empty BoxView inside a ContentView; no property of the BoxContainer is read here.
 */
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    class BoxContainerViewBuilder : ViewBuilder<BoxContainer>
    {
        public BoxContainerViewBuilder(BoxContainer container) : base(container)
        {
        }

        public override View Build()
        {
            var boxView = new BoxView();
            return new ContentView { Content = boxView };
        }
    }
}
