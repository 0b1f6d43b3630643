using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// Asks for the company key and authenticates the company; then runs the function handed to
    /// InitPage or, without one, moves on to the login page. With DefaultSettings.AutoCompanyKey
    /// the configured key is filled in and sent as soon as the page appears.
    /// </summary>
    public class CompanyKeyPage : BaseContentPage
    {
        protected Layout InnerLayout;
        protected View imageLogo;
        protected Entry EntryCompanyKey { get; set; }
        protected Button ButtonOk { get; set; }
        protected IAuthenticationService _authService;
        protected Func<Task> PostCompanyFuncAsync { get; set; }
        private bool _autoKeySent;

        public CompanyKeyPage() : base(false)
        {
            _authService = Resolver.Resolve<IAuthenticationService>();
        }

        public virtual void InitPage(Func<Task> postCompanyFuncAsync = null)
        {
            PostCompanyFuncAsync = postCompanyFuncAsync;
            ApplicationDataObj.Load();
            Content = CreateView();
        }

        protected virtual View CreateView()
        {
            BackgroundColor = Color.FromHex(DefaultColors.LoginBackground);
            NavigationPage.SetHasBackButton(this, false);
            Title = Language.Language.Instance.GetText("COMPANYKEYPAGE_TITLE");

            imageLogo = new ImageViewBuilder(Device.RuntimePlatform == Device.Android ? ImageSource.FromFile("logo.png") : ImageSource.FromFile("Images/logo.png"), ImageType.Normal) { Aspect = Aspect.AspectFit }.Build();
            EntryCompanyKey = new Entry
            {
                Placeholder = Language.Language.Instance.GetText("COMPANYKEYPAGE_COMPANY_KEY"),
                Keyboard = Keyboard.Plain,
                Text = DefaultSettings.AutoCompanyKey ? DefaultSettings.CompanyKey : string.Empty
            };
            ButtonOk = new Button { Text = Language.Language.Instance.GetText("OK") };
            ButtonOk.Clicked += async (sender, args) => await OnButtonOk();

            var wrapper = new RelativeLayout();
            wrapper.Children.Add(new ScrollView { Content = CreateContentPanel() }, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
            CreateActivityIndicator(wrapper);
            return wrapper;
        }

        protected virtual Layout CreateContentPanel()
        {
            InnerLayout = new StackLayout
            {
                Padding = new Thickness(20),
                Children = { imageLogo, EntryCompanyKey, ButtonOk }
            };
            return InnerLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (DefaultSettings.AutoCompanyKey && !_autoKeySent)
            {
                _autoKeySent = true;
                Device.BeginInvokeOnMainThread(async () => await OnButtonOk());
            }
        }

        protected virtual async Task OnButtonOk()
        {
            string companyKey = EntryCompanyKey.Text?.Trim();
            if (string.IsNullOrEmpty(companyKey))
            {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("COMPANYKEYPAGE_MISSING_KEY"), Language.Language.Instance.GetText("OK"));
                return;
            }

            string error = null;
            ButtonOk.IsEnabled = false;
            ToggleActivityIndicator(true);
            await _authService.AuthenticateCompanyAsync(companyKey, () => { }, message => error = message ?? string.Empty);
            ToggleActivityIndicator(false);
            ButtonOk.IsEnabled = true;
            if (error != null)
            {
                await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Loca.Get(error), Language.Language.Instance.GetText("OK"));
                return;
            }

            ApplicationDataObj.Load();
            NorsaLixClient.SetBaseUrl(ApplicationDataObj.CurrentCompany.CompanyBaseUrl);
            if (PostCompanyFuncAsync != null)
            {
                await PostCompanyFuncAsync();
                return;
            }

            LoginPage loginPage = _pageNavigation.GetPage<LoginPage>();
            loginPage.InitPage();
            await Navigation.PushAsync(loginPage);
            for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--)
            {
                Navigation.RemovePage(Navigation.NavigationStack[i]);
            }
        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
        }
    }
}
