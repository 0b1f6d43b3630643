// Stand-ins for the phone's services that the Android head registers (NorsaLix.BaseKit.Droid and
// the platform kit): where this machine can do the work they do it for real (network check, cache,
// clipboard, files); camera, code scanner, Wi-Fi, GPS and the mail app are plain stand-ins that the
// user answers through the host's screen.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using XLabs.Caching;
using XLabs.Platform.Device;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Email;
using XLabs.Platform.Services.GeoLocation;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace Host
{
    public sealed class Phone : IDevice, INetwork, IEmailService, IAsyncSimpleCache, IDeviceInfosService, ILocale, IClipboardService,
        IImageService, ICodeScannerService, IWifiService, IDeviceSettingsService, IGeolocator
    {
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();
        private readonly Screen _screen;

        public Phone(Screen screen)
        {
            _screen = screen;
        }

        public string Name => "Host phone";

        public INetwork Network => this;

        public string Clipboard { get; private set; }

        public string ConnectedWifi { get; private set; }

        public bool ScreenSaverAllowed { get; private set; } = true;

        public Position Position { get; set; } = new Position(48.137, 11.575) { Accuracy = 5, Altitude = 520, Heading = 0, Speed = 0 };

        private Action<NetworkStatus> _reachabilityChanged;
        private System.Threading.Timer _watch;
        private NetworkStatus _status = NetworkStatus.Reachable;

        /// <summary>
        /// As the platform does, the portal's reachability is watched (each second) while someone
        /// listens, and a change is raised on the main thread.
        /// </summary>
        public event Action<NetworkStatus> ReachabilityChanged
        {
            add
            {
                _reachabilityChanged += value;
                _watch = _watch ?? new System.Threading.Timer(_ => Watch(), null, 1000, System.Threading.Timeout.Infinite);
            }
            remove
            {
                _reachabilityChanged -= value;
            }
        }

        private void Watch()
        {
            NetworkStatus status = InternetConnectionStatus();
            if (status != _status)
            {
                _status = status;
                Device.BeginInvokeOnMainThread(() => _reachabilityChanged?.Invoke(status));
            }
            _watch.Change(1000, System.Threading.Timeout.Infinite);
        }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public NetworkStatus InternetConnectionStatus()
        {
            return IsReachable(NorsaLix.BaseKit.DefaultSettings.MasterServerHost, TimeSpan.FromSeconds(2)).Result ? NetworkStatus.Reachable : NetworkStatus.NotReachable;
        }

        /// <summary>
        /// A TCP connection to host ("name" or "name:port", port 443 when none is given).
        /// </summary>
        public async Task<bool> IsReachable(string host, TimeSpan timeout)
        {
            string[] parts = (host ?? string.Empty).Split(':');
            int port = parts.Length > 1 ? int.Parse(parts[1]) : 443;
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(parts[0], port);
                    return await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) == connect && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CanSend => true;

        public void ShowDraft(string subject, string body, bool html, string to)
        {
            _screen.Note("mail draft to " + to + ": " + subject + "\n" + body);
        }

        public Task<T> GetAsync<T>(string key)
        {
            return Task.FromResult(_cache.TryGetValue(key, out object value) ? (T)value : default(T));
        }

        public Task SetAsync<T>(string key, T value)
        {
            _cache[key] = value;
            return Task.CompletedTask;
        }

        public Task FlushAllAsync()
        {
            _cache.Clear();
            return Task.CompletedTask;
        }

        public string GetUniqueDeviceId()
        {
            return "host-" + Environment.MachineName.ToLowerInvariant();
        }

        public string GetCurrent()
        {
            return "en-GB";
        }

        public void CopyToClipboard(string title, string text)
        {
            Clipboard = text;
            _screen.Note("copied to the clipboard: " + text);
        }

        public Task<ImageSource> GetImageFromUrlResizeIfNeededAsync(string imageUrl, int maxWidth, int maxHeight)
        {
            return Task.FromResult(ImageSource.FromUri(new Uri(imageUrl)));
        }

        public Task<string> ConvertFileToBase64Async(string path)
        {
            return Task.FromResult(Convert.ToBase64String(File.ReadAllBytes(path)));
        }

        public byte[] ConvertFileToByteArrayAsync(string path, double maxSize = 10000000)
        {
            var bytes = File.ReadAllBytes(path);
            return bytes.Length <= maxSize ? bytes : null;
        }

        /// <summary>
        /// Nothing is drawn here, so a view becomes a blank picture.
        /// </summary>
        public byte[] ConvertViewToByteArray(View view)
        {
            return Convert.FromBase64String(Camera.BlankPng);
        }

        public Task<string> ScanQRCodeAsync()
        {
            return _screen.Ask("scanner: answer with the code it reads");
        }

        public void GrantAccess()
        {
        }

        public Task Connect(string ssid, string pwd, Action<bool, string> callback)
        {
            ConnectedWifi = ssid;
            callback(true, ssid);
            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            ConnectedWifi = null;
        }

        public bool IsConnectedToWifi(string ssid, string passwd)
        {
            return ConnectedWifi != null && ConnectedWifi == ssid;
        }

        public void SetScreenSaverAllowed(bool allowed)
        {
            ScreenSaverAllowed = allowed;
        }

        public void RequestPermissionForUserLocation()
        {
        }

        public void RequestPermissionForCamera()
        {
        }

        public bool HasPermissionForCamera()
        {
            return true;
        }

        public bool HasPermissionForStorage()
        {
            return true;
        }

        public void WriteToConsole(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void RequestPermissions(CrossPermission[] permissions)
        {
        }

        public bool IsGeolocationEnabled => true;

        public bool IsListening { get; private set; }

        public bool SupportsHeading => true;

        public Task<Position> GetPositionAsync(int timeout, bool includeHeading = false)
        {
            return Task.FromResult(Position);
        }

        public void StartListening(uint minTime, double minDistance, bool includeHeading = false)
        {
            IsListening = true;
            PositionChanged?.Invoke(this, new PositionEventArgs(Position));
        }

        public void StopListening()
        {
            IsListening = false;
        }
    }

    /// <summary>
    /// The camera and the gallery: each photo is a blank picture saved in the data folder.
    /// </summary>
    public sealed class Camera : Plugin.Media.Abstractions.IMedia
    {
        public const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==";
        private readonly string _folder;
        private int _count;

        public Camera(string folder)
        {
            _folder = folder;
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<Plugin.Media.Abstractions.MediaFile> PickPhotoAsync()
        {
            return TakePhotoAsync(null);
        }

        public Task<Plugin.Media.Abstractions.MediaFile> TakePhotoAsync(Plugin.Media.Abstractions.StoreCameraMediaOptions options)
        {
            string path = Path.Combine(_folder, "photo-" + ++_count + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
            return Task.FromResult(new Plugin.Media.Abstractions.MediaFile(path));
        }
    }
}
