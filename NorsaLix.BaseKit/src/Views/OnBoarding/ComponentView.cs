/*
 * Generic base for onboarding views that adds a lazily resolved component service, the shared
 * language instance and an alert helper to AbstractDataView. The service is resolved on first use
 * of ComponentService through the overridable InitComponent, so a subclass can register an
 * implementation before the base resolves it. Both reload hooks complete at once and do nothing.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Views.ViewElements;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit.Pages;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using NorsaLix.BaseKit.Views.OnBoarding.TreeView;
using NorsaLix.BaseKit.Notifications;
using static NorsaLix.BaseKit.Views.ViewElements.TwoLevelPopup;
using Plugin.Media.Abstractions;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public abstract class ComponentView<ViewContainer, ViewResponse, ViewComponentService> : AbstractDataView<ViewContainer, ViewResponse, ClientDataGenericResponse>
        where ViewContainer : ContainerDataAware
        where ViewResponse : AbstractResponse, new()
        where ViewComponentService : class
    {
        protected ViewComponentService _componentService;
        protected Language.Language _languageService;

        public ComponentView(ViewContainer container) : base(container)
        {

        }

        /// <summary>
        /// _languageService stays null until this override has run, so code reading it must run
        /// after language initialisation.
        /// </summary>
        protected override void InitLanguage()
        {
            base.InitLanguage();
            _languageService = Language.Language.Instance;
        }

        /// <summary>
        /// Shows the alert on the page at the top of the navigation stack and does nothing when the
        /// stack is empty; being async void, callers cannot await it.
        /// </summary>
        protected async void DisplayAlert(string title, string message, string OK)
        {
            if (Navigation.NavigationStack.Count > 0)
            {
                await Navigation.NavigationStack.Last().DisplayAlert(title, message, OK);
            }
        }

        protected ViewComponentService ComponentService
        {
            get
            {
                // A null result from InitComponent is not cached, so the next access tries again.
                if (_componentService != null)
                {
                    return _componentService;
                }

                return _componentService = InitComponent();
            }
        }
        protected virtual ViewComponentService InitComponent()
        {
            return Resolver.Resolve<ViewComponentService>();
        }

        protected override Task OnDataReloaded(ViewResponse data)
        {
            return Task.CompletedTask;
        }

        protected override Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            return Task.CompletedTask;
        }
    }
}
