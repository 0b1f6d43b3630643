using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using XLabs.Platform.Services;
using NorsaLix.BaseKit;
using NorsaLix.BaseKit.Droid.Services;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using XLabs.Ioc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaLix.Tests
{
    /// <summary>
    /// Drives a head in the host (stubs/Host) as the user would: a process fed with typed commands,
    /// against a portal replacement the test started. Lines are found by their text, as the user
    /// reads the screen.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static readonly string HostDll = Path.Combine(RepositoryRoot(), "stubs", "Host", "bin",
            Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))), "net10.0", "Host.dll");

        private readonly Process _process;

        public string DataFolder { get; }

        public string Screen { get; private set; }

        private Phone(string head, string portalUrl, string dataFolder)
        {
            DataFolder = dataFolder;
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll}\" {head} --portal {portalUrl} --data \"{dataFolder}\" --marker")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            _process = Process.Start(start);
            Screen = Read();
        }

        public static Phone Start(string head, string portalUrl, string dataFolder = null)
        {
            return new Phone(head, portalUrl, dataFolder ?? NewDataFolder());
        }

        /// <summary>
        /// Starts LandaRia, enters the company "demo", logs alice in and opens the application
        /// with that icon ("basic", "reporting" or "field"), on a fresh or the given data folder.
        /// </summary>
        public static Phone OpenApp(string portalUrl, string app = "basic", string dataFolder = null)
        {
            var phone = Start("LandaRia", portalUrl, dataFolder);
            phone.Type("Company key", "demo");
            phone.Tap("button \"OK\"");
            phone.LogIn("alice", "alice-pass");
            phone.Tap("app-" + app + ".png", "button");
            return phone;
        }

        public void LogIn(string user, string password)
        {
            Type("User name", user);
            Type("Password", password);
            if (Screen.Contains("switch off"))
            {
                Tap("switch off");
            }
            Tap("button \"Login\"");
        }

        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "norsalix-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Sends one command and gives its answer; after each command the screen is read anew.
        /// </summary>
        public string Send(string command)
        {
            _process.StandardInput.WriteLine(command);
            string answer = Read();
            if (Ended)
            {
                _process.WaitForExit();
                Screen = string.Empty;
            }
            else if (command != "show")
            {
                _process.StandardInput.WriteLine("show");
                Screen = Read();
            }
            else
            {
                Screen = answer;
            }
            return answer;
        }

        /// <summary>
        /// Taps the line holding the text or, with kinds given, the first such view at or after it.
        /// </summary>
        public void Tap(string text, params string[] kinds)
        {
            Send("tap " + Number(text, kinds));
        }

        /// <summary>
        /// Types into the first entry at or after the line holding the text (its label or its own
        /// text).
        /// </summary>
        public void Type(string text, string value)
        {
            Send("type " + Number(text, "entry", "editor", "search", "date", "time") + " " + value);
        }

        public void Pick(string text, string item)
        {
            Send("pick " + Number(text, "picker") + " " + item);
        }

        public void Answer(string text)
        {
            Send("answer " + text);
        }

        public int Number(string text, params string[] kinds)
        {
            string[] lines = Screen.Split('\n');
            int at = Array.FindIndex(lines, line => line.Contains(text, StringComparison.OrdinalIgnoreCase) && char.IsDigit(line.TrimStart().FirstOrDefault()));
            Assert.True(at >= 0, "no line with \"" + text + "\" on\n" + Screen);
            for (int i = at; i < lines.Length; i++)
            {
                string[] words = lines[i].Trim().Split(' ');
                if (kinds.Length == 0 || (words.Length > 1 && kinds.Contains(words[1])))
                {
                    return int.Parse(words[0]);
                }
            }
            Assert.Fail("no " + string.Join("/", kinds) + " at or after \"" + text + "\" on\n" + Screen);
            return 0;
        }

        /// <summary>
        /// The app ended (its output closed), as a phone app does after an unhandled exception.
        /// </summary>
        public bool Ended { get; private set; }

        private string Read()
        {
            var text = new StringBuilder();
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && line != "<<end>>")
            {
                text.Append(line).Append('\n');
            }
            Ended = line == null;
            return text.ToString();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(20000))
                {
                    _process.Kill(true);
                }
            }
            _process.Dispose();
        }

        private static string RepositoryRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "NorsaLix.sln")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }

    public static class PortalStoreExtensions
    {
        /// <summary>
        /// The container with that id in the applications' UI structures, to change before a phone loads it.
        /// </summary>
        public static JsonObject Container(this Portal.PortalStore store, string id)
        {
            JsonObject Find(JsonNode node) => node is JsonObject o ? (o["id"]?.ToString() == id ? o : o.Select(p => Find(p.Value)).FirstOrDefault(c => c != null))
                : node is JsonArray a ? a.Select(Find).FirstOrDefault(c => c != null) : null;
            return Find(store.Data["applications"]);
        }
    }

    /// <summary>
    /// The services the portal client resolves, registered once for this process as the platform
    /// and the app would (the app keeps some of them in statics).
    /// </summary>
    public static class ClientServices
    {
        private static readonly object Lock = new object();
        private static bool _registered;

        public static ITMatixClient NewClient(string portalUrl)
        {
            lock (Lock)
            {
                if (!_registered)
                {
                    string home = Phone.NewDataFolder();
                    Directory.CreateDirectory(Path.Combine(home, "Documents"));
                    Environment.SetEnvironmentVariable("HOME", home);
                    var container = new SimpleContainer();
                    container.Register<SimpleContainer>(container);
                    container.Register<IDataPersistenceService>(new DataPersistenceServiceAndroidImpl());
                    container.Register<IKeyValueStoreService>(new KeyValueStoreServiceImpl());
                    container.Register<INetwork>(new Host.Phone(null));
                    Resolver.SetResolver(container.GetResolver());
                    _registered = true;
                }
            }
            var uri = new Uri(portalUrl);
            DefaultSettings.MasterServerUrl = portalUrl;
            DefaultSettings.MasterServerHost = uri.Host + ":" + uri.Port;
            var appData = new ApplicationData();
            Resolver.Resolve<SimpleContainer>().Register<ApplicationData>(appData);
            return new NorsaLixClientCacheEnhanced(new NorsaLixHttpClient(), appData);
        }
    }
}
