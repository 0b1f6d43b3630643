// Stand-in for NorsaLixBaseActivity and the phone: does what the Android activity does before
// LoadApplication (Forms' platform, the platform services of 003, the language) and then creates
// the head named on the command line, pointed at the portal given or at the portal replacement.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLabs.Caching;
using XLabs.Platform.Device;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Email;
using XLabs.Platform.Services.GeoLocation;
using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Droid.Language;
using NorsaLix.BaseKit.Droid.Services;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Ioc;

namespace Host
{
    public sealed class HostSession : IAsyncDisposable
    {
        private Portal.PortalServer _portal;

        public MainLoop Loop { get; private set; }

        public Screen Screen { get; private set; }

        public Phone Phone { get; private set; }

        public Application App { get; private set; }

        public string PortalUrl { get; private set; }

        public ArEngine Ar { get; } = new ArEngine();

        /// <summary>
        /// portalUrl null starts the portal replacement on a free loopback port. The data folder
        /// is the phone's storage (it becomes HOME, where the app keeps its files).
        /// </summary>
        public static async Task<HostSession> StartAsync(string head, string portalUrl, string dataFolder)
        {
            var session = new HostSession();
            if (portalUrl == null)
            {
                session._portal = await StartPortalAsync(Path.Combine(dataFolder, "portal-port"));
                portalUrl = session._portal.Url;
            }
            session.PortalUrl = portalUrl;
            // The app keeps its files in the personal folder, which is HOME/Documents here.
            Directory.CreateDirectory(Path.Combine(dataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", dataFolder);

            var uri = new Uri(portalUrl);
            DefaultSettings.MasterServerUrl = portalUrl;
            DefaultSettings.MasterServerHost = uri.Host + ":" + uri.Port;
            // The TMDC collector is the portal replacement's POST /api/v1/data.
            (DefaultSettings.TmdcScheme, DefaultSettings.TmdcDefaultHostname, DefaultSettings.TmdcDefaultPort) = (uri.Scheme, uri.Host, uri.Port);
            // The IoT device and the certificate server are served by the portal replacement.
            NorsaLix.BaseKit.DAL.PortalRepo.DeviceHost = uri.Host + ":" + uri.Port;
            NorsaLix.BaseKit.DTOs.CertificateConfig.DefaultServer = portalUrl.TrimEnd('/');
            // The reverse geocoder is the portal replacement's.
            DefaultSettings.ReverseGeocodeUrl = portalUrl.TrimEnd('/') + "/geocoding/v1/reverse?key={0}&location={1},{2}&thumbMaps={3}";

            session.Loop = new MainLoop();
            session.Loop.Invoke(() => session.Load(head, dataFolder));
            session.Refresh();
            return session;
        }

        /// <summary>
        /// The replacement keeps the port of the last run on this data folder where it is free, so
        /// the company stored there still points at it.
        /// </summary>
        private static async Task<Portal.PortalServer> StartPortalAsync(string portFile)
        {
            Portal.PortalServer portal = null;
            if (File.Exists(portFile))
            {
                try
                {
                    portal = await Portal.PortalServer.StartAsync(int.Parse(File.ReadAllText(portFile), CultureInfo.InvariantCulture));
                }
                catch (IOException)
                {
                }
            }
            portal = portal ?? await Portal.PortalServer.StartAsync();
            Directory.CreateDirectory(Path.GetDirectoryName(portFile));
            File.WriteAllText(portFile, new Uri(portal.Url).Port.ToString(CultureInfo.InvariantCulture));
            return portal;
        }

        private int Load(string head, string dataFolder)
        {
            var platform = new PlatformServices(Loop);
            Device.PlatformServices = platform;
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Screen = new Screen();
            Phone = new Phone(Screen);
            platform.UriOpened = uri => Screen.Note("opened " + uri);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<ILocale>(Phone);
            var persistence = new DataPersistenceServiceAndroidImpl();
            DependencyService.RegisterSingleton<IDataPersistenceService>(persistence);
            new Language(new LanguageContentProvider());

            var container = new SimpleContainer();
            container.Register<SimpleContainer>(container);
            Resolver.SetResolver(container.GetResolver());
            container.Register<IDataPersistenceService>(persistence);
            container.Register<ITcpClient>(new TcpClientAndroidImpl());
            container.Register<IDevice>(Phone);
            container.Register<INetwork>(Phone);
            container.Register<IGeolocator>(Phone);
            container.Register<IEmailService>(Phone);
            container.Register<IAsyncSimpleCache>(Phone);
            container.Register<IDeviceInfosService>(Phone);
            container.Register<IClipboardService>(Phone);
            container.Register<IImageService>(Phone);
            container.Register<ICodeScannerService>(Phone);
            container.Register<IWifiService>(Phone);
            container.Register<IDeviceSettingsService>(Phone);
            Plugin.Media.CrossMedia.Current = new Camera(dataFolder);
            container.Register<IARService>(Ar);
            ((Plugin.PushNotification.PushNotificationManager)Plugin.PushNotification.CrossPushNotification.Current).Token = "push-" + Phone.GetUniqueDeviceId();

            Type appType = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(head + "." + head)).FirstOrDefault(type => type != null)
                ?? Type.GetType(head + "." + head + ", " + head, true);
            App = (Application)Activator.CreateInstance(appType);
            new WebViews(App, Screen);
            return 0;
        }

        /// <summary>
        /// Carries out one command and gives what it prints: the screen for show, otherwise an
        /// error or nothing.
        /// </summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            string result;
            switch (words[0])
            {
                case "show":
                    return Loop.Invoke(() => Screen.Show());
                case "tap":
                    result = Loop.Invoke(() => Screen.Tap(Number(words)));
                    break;
                case "hold":
                    result = Loop.Invoke(() => Screen.Hold(Number(words)));
                    break;
                case "type":
                    result = Loop.Invoke(() => Screen.Type(Number(words), words.Length > 2 ? words[2] : string.Empty));
                    break;
                case "pick":
                    result = Loop.Invoke(() => Screen.Pick(Number(words), words.Length > 2 ? words[2] : string.Empty));
                    break;
                case "back":
                    result = Loop.Invoke(() => Screen.Back());
                    break;
                case "answer":
                    result = Screen.Answer(command.Trim().Length > 7 ? command.Trim().Substring(7) : string.Empty);
                    break;
                case "track":
                    result = Loop.Invoke(() => Ar.Track(Screen.CurrentPage, words.Length > 1 ? words[1] : string.Empty));
                    break;
                case "push":
                    var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(command.Trim().Substring(4));
                    result = Loop.Invoke(() => { ((Plugin.PushNotification.PushNotificationManager)Plugin.PushNotification.CrossPushNotification.Current).RaiseNotificationReceived(payload); return (string)null; });
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    result = null;
                    break;
                default:
                    return "unknown command: " + words[0] + " (show, tap N, hold N, type N TEXT, pick N ITEM, back, answer TEXT, track TARGET, push JSON, wait SECONDS, quit)";
            }
            Refresh();
            return result;
        }

        private int _reportedErrors;

        /// <summary>
        /// Lets the app finish what the command started and shows the page on top; errors the app
        /// reported to its crash reporter go to standard error.
        /// </summary>
        private void Refresh()
        {
            for (int i = 0; i < 3; i++)
            {
                Loop.Settle();
                Loop.Invoke(() => { Screen.Update(); return 0; });
            }
            lock (Microsoft.AppCenter.Crashes.Crashes.Errors)
            {
                foreach (var report in Microsoft.AppCenter.Crashes.Crashes.Errors.Skip(_reportedErrors))
                {
                    Console.Error.WriteLine("crash report: " + report.Error);
                }
                _reportedErrors = Microsoft.AppCenter.Crashes.Crashes.Errors.Count;
            }
        }

        private static int Number(string[] words)
        {
            return words.Length > 1 && int.TryParse(words[1], out int number) ? number : 0;
        }

        public async ValueTask DisposeAsync()
        {
            if (_portal != null)
            {
                await _portal.DisposeAsync();
            }
        }
    }
}
