/*
 * Builds a StackLayout with no padding or spacing for a BaseContainer and adds one view per child,
 * each built through AbstractContainerViewBuilder with this container as its parent. The calling
 * page, navigation, device selection and shared registration maps are passed on, so every nested
 * view registers into the same collections as the root.
 */
using System;

using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Builders
{
    class BaseContainerViewBuilder : ContainerViewBuilder<BaseContainer>
    {
        public BaseContainerViewBuilder(ContainerViewBuilderParams<BaseContainer> builderParams):base(builderParams)
        {
        }

        public override View Build()
        {
            StackLayout layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.Start;
            layout.HorizontalOptions = LayoutOptions.Center;
            layout.Padding = new Thickness(0);
            layout.Spacing = 0;

            var size = UITools.CalculateAbsoluteSize(this.Container.Size, true);

            layout.WidthRequest = size.Width;
            layout.HeightRequest = size.Height;

            // Layout values other than Vertical and Horizontal leave the StackLayout's default
            // orientation.
            switch (this.Container.Layout)
            {
                case LayoutType.Vertical:
                    {
                        layout.Orientation = StackOrientation.Vertical;
                        break;
                    }

                case LayoutType.Horizontal:
                    {
                        layout.Orientation = StackOrientation.Horizontal;
                        break;
                    }
            }

            // A null or empty child list shows a localized NO_ELEMENTS label instead.
            if (this.Container.Children == null || this.Container.Children.Count == 0)
            {
                layout.Children.Add
                (new Label() { Text = Language.Language.Instance.GetText("NO_ELEMENTS") });
            }

            else
            {

                // Sorts the container's own list in place by Position; List.Sort is not stable, so
                // children with equal positions may change order.
                this.Container.Children.Sort((a, b) => { return a.Position.CompareTo(b.Position); });

                foreach (var child in this.Container.Children)
                {
                    // Set before building so that the child's parent chain is there for the
                    // nesting check in size scaling.
                    child.ParentContainer = this.Container;
                    var childView = new AbstractContainerViewBuilder(new AbstractContainerViewBuilderParams
                    {
                            CallingPage =  this.Params.CallingPage,
                            Container =  child,
                            DataAwareViews =  this.Params.DataAwareViews,
                            LiveDataAwareViews =  this.Params.LiveDataAwareViews,
                            LifecycleViews =  this.Params.LifecycleViews,
                            DeviceSelection =  this.Params.DeviceSelection,
                            NavigationFunc = this.Params.NavigationFunc,
                            ParentContainer = this.Container,
                            LandaRialication = this.Params.LandaRialication,

                }).Build();

                    // Null means the child was invisible or its factory returned null, and it is
                    // left out.
                    if (childView != null)
                    {
                        layout.Children.Add(childView);
                    }
                }
            }

            return layout;
        }
    }
}
