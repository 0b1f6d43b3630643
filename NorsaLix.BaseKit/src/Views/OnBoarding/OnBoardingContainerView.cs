/*
 * Builds a stack layout for an on-boarding component container and fills it with one view per
 * child container. The constructor first makes sure the resolver can supply an on-boarding
 * component service. If it cannot, one new OnBoardingComponentService is registered as
 * IOnBoardingComponentService, InitComponent is called on the resolved service, and the same
 * instance is registered as ISynchService. The constructor then resolves the localisation service.
 * Build reads Container and Params, sizes and orients the layout, and sorts the children by
 * Position. Each child is handed to an AbstractContainerViewBuilder that gets the same calling
 * page, data-aware view lists, device selection, navigation function and LandaRialication value.
 */
using System;
using XLabs.Ioc;

using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Views.Builders;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DAL;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Tools;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    /// <summary>
    /// OnBoarding container view.
    /// </summary>
    public class OnBoardingContainerView : ContainerViewBuilder<ComponentContainer>
    {
        protected ComponentContainer _container;
        protected AbstractContainerViewBuilderParams _params;
        private ICodeScannerService codeScannerService;
        private IOnBoardingComponentService _onboardingService;

        /// <summary>
        /// Gets or sets the Loca.
        /// </summary>
        /// <value>The Loca.</value>
        protected ILocaService Loca { get; set; }

        /// <summary>
        /// Resolved lazily on first read. If the resolver yields null, the field stays null and the
        /// next read tries again.
        /// </summary>
        protected ICodeScannerService CodeScannerService
        {
            get
            {
                if (codeScannerService == null)
                {
                    codeScannerService = Resolver.Resolve<ICodeScannerService>();
                }
                return codeScannerService;
            }
        }

        /// <summary>
        /// Same lazy pattern as CodeScannerService: the assignment expression both caches and
        /// returns the resolved service.
        /// </summary>
        protected IOnBoardingComponentService OnBoardingService
        {
            get
            {
                if (_onboardingService != null)
                {
                    return _onboardingService;
                }
                return _onboardingService = Resolver.Resolve<IOnBoardingComponentService>();
            }
        }

        public OnBoardingContainerView (ComponentContainer container, ContainerViewBuilderParams<ComponentContainer> parameters) : base(parameters)
        {
            // Registration happens only when nothing is resolvable yet, so later views reuse the
            // first instance. The same object is registered as ISynchService after InitComponent
            // has run on it.
            if(Resolver.Resolve<IOnBoardingComponentService>() == null)
            {
                var onBoardingComponentService = new OnBoardingComponentService ();
                Resolver.Resolve<SimpleContainer>().Register<IOnBoardingComponentService>(onBoardingComponentService);
                Resolver.Resolve<IOnBoardingComponentService> ().InitComponent ();
                Resolver.Resolve<SimpleContainer>().Register<ISynchService>(onBoardingComponentService);
            }

            this.Loca = Resolver.Resolve<ILocaService>();

            _container = container;
        }

        public override View Build ()
        {
            StackLayout layout = new StackLayout ();
            layout.VerticalOptions = LayoutOptions.Start;
            layout.HorizontalOptions = LayoutOptions.Center;
            layout.Padding = new Thickness(0);
            layout.Spacing = 0;
            NorsaLix.BaseKit.Elements.Size size = UITools.CalculateAbsoluteSize(Container.Size, true);
            layout.WidthRequest = size.Width;
            layout.HeightRequest = size.Height;

            // Only LayoutType.Horizontal gives a horizontal stack; any other value falls back to
            // vertical.
            switch (Container.Layout) {

            case LayoutType.Horizontal:
                layout.Orientation = StackOrientation.Horizontal;
                break;
            default:
                layout.Orientation = StackOrientation.Vertical;
                break;
            }

            // A null or empty child list yields a single localized NO_ELEMENTS label instead of an
            // empty layout.
            if (Container.Children == null || Container.Children.Count == 0)
            {
                layout.Children.Add(new Label (){Text = Language.Language.Instance.GetText ("NO_ELEMENTS")});
            }
            else
            {
                // The sort works in place on the container's own child list, so the Position order
                // stays on the model after Build.
                Container.Children.Sort(delegate(ViewContainer a, ViewContainer b) {
                    return a.Position.CompareTo(b.Position);
                });

                foreach (var child in Container.Children) {

                    // Each child is linked back to this container before its own builder runs, and
                    // the same container is passed as ParentContainer in the parameters.
                    child.ParentContainer = Container;
                    View view = new AbstractContainerViewBuilder (
                        new AbstractContainerViewBuilderParams() {
                            CallingPage = this.Params.CallingPage,
                            Container = child,
                            DataAwareViews = this.Params.DataAwareViews,
                            LiveDataAwareViews = this.Params.LiveDataAwareViews,
                            DeviceSelection = this.Params.DeviceSelection,
                            NavigationFunc = this.Params.NavigationFunc,
                            ParentContainer = Container,
                            LandaRialication = this.Params.LandaRialication
                        }
                    ).Build ();
                    // Builders that return null for a child are skipped, so the layout may hold
                    // fewer views than there are children.
                    if (view != null) {
                        layout.Children.Add (view);
                    }
                }
            }
            return layout;
        }
    }
}
