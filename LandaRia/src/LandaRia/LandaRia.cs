/*
 * Picks the app's start page and sets up its shared services. InitFirst applies app constants,
 * then settings, colour and translation files. InitLast makes sure a page presenter exists and
 * pairs base-kit page types with this app's pages. GetMainPage wraps the start page that
 * VerfiyStartUpPage picks from the stored company and session.
 */
using System;
using Xamarin.Forms;
using XLabs.Ioc;

using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages.Navigation;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Exceptions;
using LandaRia.Pages;

namespace LandaRia
{
	public class LandaRia : NorsaLixBaseApp
    {
		public LandaRia()
		{
            
		}

        protected override void InitFirst()
        {
            // Constants are applied before any config file is loaded.
            AppSpecificConstants.SetAppSpecificDefaults();
            DefaultSettings.LoadConfigFile(this.GetType(), "app_settings.conf");
            DefaultColors.LoadConfigFile(this.GetType(), "scheme.conf");
            // The base kit's translation file is loaded before the app's own.
            Language.LoadConfigFile(this.GetType().BaseType, "translation.lag");
            Language.LoadConfigFile(this.GetType(), "translation.lag");
            base.InitFirst();
        }

        protected override void InitLast()
        {
            var container = Resolver.Resolve<SimpleContainer>();
            var pp = Resolver.Resolve<IPagePresenter>();
            // A new presenter is created and registered only when the container has none, so one
            // that is already registered is reused.
            if (pp == null)
            {
                pp = new NorsaLix.BaseKit.Pages.Navigation.PagePresenter();
                container.Register<IPagePresenter>(pp);
            }
            // Each call pairs a base-kit page type with the page type this app uses for it.
            pp.AddPage<NorsaLix.BaseKit.Pages.LoginPage, NorsaLixLoginPage>();
            pp.AddPage<NorsaLix.BaseKit.Pages.RegisterPage, NorsaLix.BaseKit.Pages.Branded.BrandedRegisterPage>();
            pp.AddPage<NorsaLix.BaseKit.Pages.CompanyKeyPage, NorsaLixCompanyKeyPage>();            
            base.InitLast();
        }

        protected override Page GetMainPage()
        {
            // The bar colours come from hex strings in DefaultColors, which is filled from
            // scheme.conf in InitFirst.
            NavigationPage mainPage = new NavigationPage(VerfiyStartUpPage());
            mainPage.BarBackgroundColor = Color.FromHex(DefaultColors.TitleBarBackground);
            mainPage.BarTextColor = Color.FromHex(DefaultColors.TitleBarText);
            StackLayout stack = new StackLayout();
            stack.BackgroundColor = Color.Red;
            stack.HorizontalOptions = LayoutOptions.FillAndExpand;
            stack.VerticalOptions = LayoutOptions.FillAndExpand;
            stack.Children.Add(new Label { Text = "Test" });
            NavigationPage.SetTitleView(mainPage, stack);
            return mainPage;
        }
        
        /// <summary>
        /// With no stored company, the company key page is shown. With a company but no user
        /// holding both a session id and a CSRF token, the login page is shown. Otherwise the
        /// applications page is shown.
        /// </summary>
        private Page VerfiyStartUpPage()
        {
            Page startPage = null;
            ITMatixClient tmClient = Resolver.Resolve<ITMatixClient>();

            var appObject = new ApplicationData();
            appObject.Load();

            if (appObject.CurrentCompany != null)
            {
                // The base URL is set before GetCurrentUser, so the client is pointed at the
                // stored company's server first.
                tmClient.SetBaseUrl(appObject.CurrentCompany.CompanyBaseUrl);

                var cu = tmClient.GetCurrentUser();
                if (cu != null && !String.IsNullOrEmpty(cu.SessionId) && !String.IsNullOrEmpty(cu.CsrfToken))
                {
                    // URL placeholder values are saved only on the logged-in path, before the
                    // applications page is built.
                    AddFixedKeywordsToKeyValueStore(appObject);
                    LandaRialicationsPage ap = new LandaRialicationsPage();
                    ap.InitPage();
                    startPage = ap;
                }
                else
                {
                    NorsaLixLoginPage l = new NorsaLixLoginPage();
                    l.InitPage();
                    startPage = l;
                }
            }
            else
            {
                NorsaLixCompanyKeyPage ck = new NorsaLixCompanyKeyPage();
                ck.InitPage();
                startPage = ck;
            }
            return startPage;
        }

        /// <summary>
        /// The phone id is always saved. The user id is saved only when there is a current user,
        /// and the user name only when credentials are stored.
        /// </summary>
        protected void AddFixedKeywordsToKeyValueStore(ApplicationData appObject)
        {
            IKeyValueStoreService keyValueStore = Resolver.Resolve<IKeyValueStoreService>();
            IDeviceInfosService deviceInfos = Resolver.Resolve<IDeviceInfosService>();

            keyValueStore.Save(DefaultSettings.UrlPlaceholderPhoneId, deviceInfos.GetUniqueDeviceId());

            User currentUser = Resolver.Resolve<ITMatixClient>().GetCurrentUser();
            if (currentUser != null)
            {
                keyValueStore.Save(DefaultSettings.UrlPlaceholderUserId, currentUser.UserId.ToString());
            }

            if (appObject.IsCredentialsAvailable)
            {
                keyValueStore.Save(DefaultSettings.UrlPlaceholderUserName, appObject.Credentials.UserName);
            }

        }
    }
}
