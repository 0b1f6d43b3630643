using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// A sub-screen of an application: one container of the application's UI structure, opened
    /// from a link, with the application's menu and device selection.
    /// </summary>
    public class ApplicationSubPage : ContentUIPage
    {
        public ApplicationSubPage(ViewContainer container, MainMenu mainMenu, ContextMenuStyle contextMenuStyle, LandaRialication application, DeviceSelection deviceSelection)
            : base(container, mainMenu, contextMenuStyle, application, deviceSelection)
        {
        }

        public override async Task InitPage()
        {
            await base.InitPage();
            SetPageType(PageTypes.APPLICATIONPAGE);
            if (Container.BackgroundColor != null)
            {
                BackgroundColor = Color.FromHex(Container.BackgroundColor);
            }
        }

        /// <summary>
        /// Reloads the data of every view on this page.
        /// </summary>
        public async Task ReloadPageContent()
        {
            await ReloadDataAsync(true);
        }

        protected override View OnCreateUIStructure(ViewContainer container,
            Dictionary<string, IDataAware> dataAwareViews,
            Dictionary<string, ILiveDataAware> liveDataAwareViews,
            Dictionary<string, IViewLifecycle> lifecycleViews)
        {
            var contentWrapper = new RelativeLayout();
            View contentView = new AbstractContainerViewBuilder(
                new AbstractContainerViewBuilderParams
                {
                    CallingPage = this,
                    Container = container,
                    DataAwareViews = dataAwareViews,
                    LiveDataAwareViews = liveDataAwareViews,
                    LifecycleViews = lifecycleViews,
                    DeviceSelection = DeviceSelection,
                    NavigationFunc = NavigateToIdAsync,
                    ParentContainer = null,
                    LandaRialication = LandaRialication
                }).Build();
            contentWrapper.Children.Add(new StackLayout { Children = { offlineModeBanner, contentView } },
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(contentView.WidthRequest),
                Constraint.Constant(contentView.HeightRequest));
            CreateActivityIndicator(contentWrapper);
            if (HasScrollableElement)
            {
                return contentWrapper;
            }
            return new ScrollView { Content = contentWrapper };
        }
    }
}
