// Stand-in for the Android platform under Xamarin.Forms (what Forms.Init and the renderers give a
// running app): one main thread with its message loop, timers, named sizes, native sizes and the
// system resources. It draws nothing; Screen shows the pages as text.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The app's main thread: runs posted work in order; Settle waits until it has been idle for a
    /// while.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int _pending;
        private long _posted;

        public Thread Thread { get; }

        public MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            Interlocked.Increment(ref _posted);
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return 0; });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            Post(_ =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception exception)
                {
                    done.SetException(exception);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns once nothing was posted for quietMs (work on other threads that posts back
        /// counts), or after maxMs.
        /// </summary>
        public void Settle(int quietMs = 250, int maxMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                long posted = Interlocked.Read(ref _posted);
                Thread.Sleep(quietMs);
                if (Volatile.Read(ref _pending) == 0 && Interlocked.Read(ref _posted) == posted)
                {
                    return;
                }
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                // As on Android, what escapes a main-thread callback is unhandled: the runtime
                // raises AppDomain.UnhandledException (the app's crash handlers run) and the app ends.
                callback(state);
                Interlocked.Decrement(ref _pending);
            }
        }
    }

    public sealed class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        private readonly MainLoop _loop;

        public PlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public Action<Uri> UriOpened { get; set; }

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(_loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new Storage(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), "isolated"));
        }

        public void OpenUriAction(Uri uri)
        {
            UriOpened?.Invoke(uri);
        }

        /// <summary>
        /// The callback runs on the main thread and again after each interval while it returns
        /// true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Text is measured as 7 units a character and 20 a line; other views ask for 40 by 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            var size = text != null ? new Size(Math.Min(text.Length * 7, widthConstraint), 20) : new Size(40, 40);
            return new SizeRequest(size);
        }

        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }

        /// <summary>
        /// The app's isolated storage (Forms keeps its image cache there): a folder of the phone's
        /// storage.
        /// </summary>
        private sealed class Storage : IIsolatedStorageFile
        {
            private readonly string _root;

            public Storage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(_root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(_root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
            }
        }

        private sealed class LoopTicker : Ticker
        {
            private readonly MainLoop _loop;
            private Timer _timer;

            public LoopTicker(MainLoop loop)
            {
                _loop = loop;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _loop.Post(__ => SendSignals(), null), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    public sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Screen.Width, Screen.Height);

        public override Size ScaledScreenSize => PixelScreenSize;

        public override double ScalingFactor => 1;
    }
}
