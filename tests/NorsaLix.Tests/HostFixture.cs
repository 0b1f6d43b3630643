using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using LandaRia.RepairKit.Platform.Services;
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
    /// Runs a head in the host (stubs/Host) as the user would: a process fed with typed commands,
    /// against a portal replacement the test started.
    /// </summary>
    public static class Hosts
    {
        private static readonly string HostDll = Path.Combine(RepositoryRoot(), "stubs", "Host", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Parent.Name, "net10.0", "Host.dll");

        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "norsalix-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The transcript: the start screen, then each command with what it printed.
        /// </summary>
        public static async Task<string> RunAsync(string head, string portalUrl, string dataFolder, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll}\" {head} --portal {portalUrl} --data \"{dataFolder}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                foreach (string command in commands)
                {
                    await process.StandardInput.WriteLineAsync(command);
                }
                await process.StandardInput.WriteLineAsync("quit");
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                }
                return await output + await errors;
            }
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
                    string home = Hosts.NewDataFolder();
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
