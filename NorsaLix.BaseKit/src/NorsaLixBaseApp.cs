using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Pages.Navigation;
using NorsaLix.BaseKit.Push;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Helpers.InstructionHandler;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Builders;
using NorsaLix.BaseKit.Views.GenericReporting;
using NorsaLix.BaseKit.Views.Utils;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit
{
    /// <summary>
    /// The application both heads derive from. It sets up the IoC container (taking over one the
    /// platform has already filled with its services) and the shared services, then runs the
    /// heads' InitFirst, InitContainerViews and InitLast and shows GetMainPage.
    /// </summary>
    public abstract class NorsaLixBaseApp : Application
    {
        private bool? _isPortrait;

        protected SimpleContainer Container { get; private set; }

        protected NorsaLixBaseApp()
        {
            Container = Resolver.Resolve<SimpleContainer>();
            if (Container == null)
            {
                Container = new SimpleContainer();
                Container.Register<SimpleContainer>(Container);
                Resolver.SetResolver(Container.GetResolver());
            }

            InitFirst();
            InitContainerViews();
            InitLast();
            MainPage = GetMainPage();
            MainPage.SizeChanged += OnMainPageSizeChanged;
        }

        /// <summary>
        /// Registers the shared services in the order their constructors resolve each other.
        /// </summary>
        protected virtual void InitFirst()
        {
            var appData = new ApplicationData();
            Container.Register<ApplicationData>(appData);
            Container.Register<IKeyValueStoreService>(new KeyValueStoreServiceImpl());
            Container.Register<ILocaService>(new LocaServiceAppResourcesImpl());
            Container.Register<IPagePresenter>(new PagePresenter());
            Container.Register<PopupService>(new PopupService());
            Container.Register<ErrorMessageService>(new ErrorMessageService());

            ITMatixClient client = new NorsaLixClientCacheEnhanced(new NorsaLixHttpClient(), appData);
            Container.Register<ITMatixClient>(client);
            Container.Register<IUserInformationService>(new UserInformationService(appData, client));
            Container.Register<IAuthenticationService>(new NorsaLixAuthenticationService());
            Container.Register<IBackgroundSenderService>(new BackgroundSenderServiceImpl());
            Container.Register<IJobService>(new JobServiceImpl());
            Container.Register<ICrashReportService>(new CrashReportService());
            Container.Register<IMapOptionsService>(new MapOptionsService(client));
            Container.Register<IGenericReportOptionsService>(new GenericReportOptionsServiceImpl(client));
            Container.Register<IARImageTargetService>(new ARImageTargetServiceImpl());
            Container.Register<ReportingComponentsMessenger>(new ReportingComponentsMessenger());
            Container.Register<ReportingRequestPayloadBuilder>(new ReportingRequestPayloadBuilder());
            Container.Register<ReportingDTOObjectBuilder>(new ReportingDTOObjectBuilder());
            Container.Register<GenericReportingConfigController>(new GenericReportingConfigController());
            Container.Register<InstructionHandler>(new InstructionHandler());
            Container.Register<GeoLocationService>(new GeoLocationService());
            var settings = new ApplicationSettings();
            settings.Load();
            Container.Register<ApplicationSettings>(settings);
            var onBoarding = new OnBoardingComponentService();
            onBoarding.InitComponent();
            Container.Register<IOnBoardingComponentService>(onBoarding);
            Container.Register<ISynchService>(onBoarding);
        }

        protected virtual void InitContainerViews()
        {
            ComponentRegistrationOffice.InitializeTheOffice();
        }

        /// <summary>
        /// Clears the caches after a version change, reports unhandled exceptions and starts the
        /// push notifications.
        /// </summary>
        protected virtual void InitLast()
        {
            new ApplicationStartupHandler().Handle();

            var crashReportService = Resolver.Resolve<ICrashReportService>();
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => crashReportService.SendCrashReport(args.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, args) => crashReportService.SendCrashReport(args.Exception);

            CrossPushInitializer.InitPushNotifications(() => { }, () => { });
        }

        protected abstract Page GetMainPage();

        protected override void OnSleep()
        {
            (CurrentPage() as IAppStateAware)?.OnSuspended();
        }

        protected override void OnResume()
        {
            (CurrentPage() as IAppStateAware)?.OnResumed();
        }

        private Page CurrentPage()
        {
            return MainPage is NavigationPage navigationPage ? navigationPage.CurrentPage : MainPage;
        }

        private void OnMainPageSizeChanged(object sender, EventArgs e)
        {
            bool isPortrait = MainPage.Height >= MainPage.Width;
            if (_isPortrait.HasValue && _isPortrait != isPortrait)
            {
                MessagingCenter.Send(this, "OrientationChange");
            }
            _isPortrait = isPortrait;
        }
    }
}
