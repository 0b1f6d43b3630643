/*
 * Sets up the app and picks its first page. InitFirst loads settings, colors and translations
 * before the base initialization. InitLast registers a report view builder, runs the base step,
 * then maps LoginPage and RegisterPage to branded subclasses. GetMainPage wraps the chosen start
 * page in a colored NavigationPage. The company key page comes first when the stored company is
 * missing or its key differs from the configured one. Otherwise the client is pointed at the
 * company URL, and the applications page opens if a session exists, else the login page.
 */
using Xamarin.Forms;

using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Pages.Branded;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Builders;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages.Navigation;

using XLabs.Ioc;

using WelmeVik.Pages;



namespace WelmeVik
{
    public class WelmeVik : NorsaLixBaseApp
    {  
        public WelmeVik()
            : base()
        {
        }


        protected override void InitFirst()
        {
            // These files are loaded ahead of base.InitFirst(), so the base initialization runs
            // with these values already in place.
            DefaultSettings.LoadConfigFile(this.GetType(), "app_settings.conf");
            DefaultColors.LoadConfigFile(this.GetType(), "scheme.conf", true);

            // The same translation file name is loaded twice: first for the base type, then for
            // this type.
            Language.LoadConfigFile(this.GetType().BaseType, "translation.lag");
            Language.LoadConfigFile(this.GetType(), "translation.lag");

            base.InitFirst();
        }

        protected override async void InitLast()
        {
            // Under the key "mapoptions", the builder makes a GenericReportingView; the `as` cast
            // yields null for any container that is not a GenericReportingContainer.
            ComponentRegistrationOffice.Office.RegisterComponent<GenericReportingContainer>("mapoptions", (builderParams, container) =>
            {
                return new GenericReportingView(container as GenericReportingContainer, builderParams.LandaRialication, builderParams.NavigationFunc);
            });

            base.InitLast();

            IPagePresenter presenter = Resolver.Resolve<IPagePresenter>();
            // The presenter maps each base page type to the subclass shown in its place.
            presenter.AddPage<LoginPage, ALVAVEXLoginPage>();
            presenter.AddPage<RegisterPage, BrandedRegisterPage>();

        }

        protected override void InitContainerViews()
        {
            base.InitContainerViews();
        }

        protected override Page GetMainPage()
        {
            // The title bar colors are parsed from hex strings held in DefaultColors.
            return new NavigationPage(VerfiyStartUpPage())
            {
                BarBackgroundColor = Color.FromHex(DefaultColors.TitleBarBackground),
                BarTextColor = Color.FromHex(DefaultColors.TitleBarText)
            };
        }

        private Page VerfiyStartUpPage()
        {
            Page page = null;
            var norsalixClient = Resolver.Resolve<ITMatixClient>();

            var appObject = new ApplicationData();
            appObject.Load();

            // A null company short-circuits before CompanyKey is read, so past this branch
            // CurrentCompany is non-null, which the SetBaseUrl call below needs.
            if (appObject.CurrentCompany == null || appObject.CurrentCompany.CompanyKey != DefaultSettings.CompanyKey)
            {
                // company key has been changed since last start of release
                var companyKeyPage = new ALVAVEXCompanyKeyPage();
                companyKeyPage.InitPage();
                return companyKeyPage;
            }

            norsalixClient.SetBaseUrl(appObject.CurrentCompany.CompanyBaseUrl);
            User user = norsalixClient.GetCurrentUser();
            // The user counts as logged in only when both SessionId and CsrfToken are non-empty; a
            // user missing either gets the login page.
            if (user != null && (!string.IsNullOrEmpty(user.SessionId)) && (!string.IsNullOrEmpty(user.CsrfToken)))
            {
                //user is already logged in
                AddFixedKeywordsToKeyValueStore(appObject);
                var applicationPage = new ApplicationsPage();
                applicationPage.InitPage();
                page = applicationPage;
            }
            else
            {
                var loginPage = new ALVAVEXLoginPage();
                loginPage.InitPage();
                page = loginPage;
            }
            return page;
        }

        protected void AddFixedKeywordsToKeyValueStore(ApplicationData appObject)
        {
            var keyValueStore = Resolver.Resolve<IKeyValueStoreService>();
            var devicesInfoProvider = Resolver.Resolve<IDeviceInfosService>();

            // The device id is always stored, the user id only when a current user exists, and the
            // user name only when credentials are available.
            keyValueStore.Save(DefaultSettings.UrlPlaceholderPhoneId, devicesInfoProvider.GetUniqueDeviceId());

            var user = Resolver.Resolve<ITMatixClient>().GetCurrentUser();
            if (user!=null)
            {
                keyValueStore.Save(DefaultSettings.UrlPlaceholderUserId, user.UserId.ToString());
            }

            if (appObject.IsCredentialsAvailable)
            {
                keyValueStore.Save(DefaultSettings.UrlPlaceholderUserName, appObject.Credentials.UserName);
            }
        }
    }

    public class ALVAVEXCompanyKeyPage : CompanyKeyPage
    {
        public ALVAVEXCompanyKeyPage() : base()
        {
        }

        protected override View CreateView()
        {
            var view = base.CreateView();

            // With the OK button and key entry hidden, the user cannot type a company key on this
            // page.
            this.ButtonOk.IsVisible = false;
            this.EntryCompanyKey.IsVisible = false;

            return view;
        }
    }
}
