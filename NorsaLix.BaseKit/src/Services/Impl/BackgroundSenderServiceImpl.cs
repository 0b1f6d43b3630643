/*
 * Turns device positions into position-update records, both periodically and on demand. It queues
 * them, persists the queue to a JSON file and uploads them through a TCP client. Configure must
 * run first: it creates the location service, resolves persistence and reloads any saved queue.
 * Start launches a long-running loop that waits the configured interval, fetches a position and
 * calls SendPosition; Stop cancels that loop. SendPosition enqueues and saves the update, then
 * schedules SendQueuedPositionUpdates on the main thread, which drains the queue and puts failed
 * uploads back under queueLock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Platform.Device;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class BackgroundSenderServiceImpl : IBackgroundSenderService
    {
        private const string pathPersistedQueue = "backgroundsenderqueue.json";
        private BackgroundSenderConfig Config { get; set; }
        private const string protocolVersion = "1.2";
        IDevice device;
        private IDevice Device
        {
            get
            {
                if (device == null)
                {
                    device = Resolver.Resolve<IDevice>();
                }
                return device;
            }
        }

        /// <summary>
        /// Requests waiting for upload, oldest first. Every access goes through queueLock except
        /// the load in Configure, which runs before any sending starts.
        /// </summary>
        private Queue<PositionUpdateRequest> PositionUpdates { get; set; }
        private readonly object queueLock = new object();
        private UTF8Encoding Encoding { get; set; }
        private bool IsSendingUpdates { get; set; }
        private IDataPersistenceService DataPersistenceService { get; set; }
        private BackgroundSenderLocationService LocationService { get; set; }

        private CancellationTokenSource CancelToken { get; set; }

        public BackgroundSenderServiceImpl()
        {
            Encoding = new UTF8Encoding();
        }

        private void LoadQueueFromDisk()
        {
            PositionUpdates = DataPersistenceService.Load<Queue<PositionUpdateRequest>>(pathPersistedQueue);
            // When Load returns null, an empty queue is used instead.
            if (PositionUpdates == null)
            {
                PositionUpdates = new Queue<PositionUpdateRequest>();
            }
        }

        private void SaveQueueToDisk()
        {
            lock (queueLock)
            {
                DataPersistenceService.Save<Queue<PositionUpdateRequest>>(pathPersistedQueue, PositionUpdates);
            }
        }

        /// <summary>
        /// Removes the oldest request under the lock, so a concurrent SendPosition cannot enqueue
        /// in the middle of it. Returns false with a null request when the queue is empty.
        /// </summary>
        private bool TryDequeueUpdate(out PositionUpdateRequest request)
        {
            lock (queueLock)
            {
                if (PositionUpdates.Count > 0)
                {
                    request = PositionUpdates.Dequeue();
                    return true;
                }
                request = null;
                return false;
            }
        }

        /// <summary>
        /// Must precede Start, which reads Config and LocationService directly. SendManualUpdate
        /// instead returns early while Config is null.
        /// </summary>
        public void Configure(BackgroundSenderConfig config)
        {
            Config = config;
            LocationService = new BackgroundSenderLocationService(config);
            DataPersistenceService = Resolver.Resolve<IDataPersistenceService>();
            LoadQueueFromDisk();
        }

        public void Start()
        {
            // The loop runs only with interval sending enabled, location services required,
            // geolocation on and a device id available. Otherwise Start does nothing and IsRunning
            // stays false.
            if (Config.IsIntervalEnabled &&
                Config.IsLocationServicesRequired &&
                LocationService.IsGeolocationEnabled &&
                !string.IsNullOrWhiteSpace(GetDeviceId()))
            {
                CancelToken = new CancellationTokenSource();
                // Continuous listening lets each cycle's GetPosition return the listener's cached
                // position instead of waiting for a new fix.
                LocationService.AlwaysListen = true;
                Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning, CancelToken.Token);
            }

        }

        public void Stop()
        {
            if (LocationService != null)
            {
                LocationService.AlwaysListen = false;
            }

            if (CancelToken != null)
            {
                // Cancelling makes the pending Task.Delay in Run throw TaskCanceledException,
                // which ends the loop.
                CancelToken.Cancel();
            }

        }

        public bool IsRunning()
        {
            return IsSendingUpdates;
        }

        public async Task Run(object source)
        {
            IsSendingUpdates = true;
            try
            {
                while (!CancelToken.IsCancellationRequested)
                {
                    // Wait
                    await Task.Delay(Config.IntervalSeconds * 1000, CancelToken.Token);

                    try
                    {
                        // Get Position
                        var position = await LocationService.GetPosition();

                        // Send
                        SendPosition(position);
                    }
                    catch (TaskCanceledException)
                    {
                        // Rethrown so that cancellation reaches the outer handler and stops the
                        // loop instead of being treated as a skipped cycle.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Skip this cycle and try again after the next interval
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // This is normal on opening Background Send settings page
            }
            // IsRunning reports this flag, which turns false only after the loop has ended.
            IsSendingUpdates = false;
        }

        public async Task SendManualUpdate(bool ignorePosition, Dictionary<string, string> parameters = null)
        {
            if (Config == null)
            {
                return;
            }

            // The coordinates stay at double.MinValue unless a real position is fetched.
            // SendPosition adds coordinates only when GeoTools accepts them as valid.
            var wantedPos = new Position();
            wantedPos.Latitude = double.MinValue;
            wantedPos.Longitude = double.MinValue;
            if (!ignorePosition && this.LocationService.IsGeolocationEnabled)
            {
                wantedPos = await LocationService.GetPosition();
            }

            try
            {
                // Send
                SendPosition(wantedPos, parameters);
            }
            catch (TaskCanceledException)
            {
                // This is normal on opening Background Send settings page
            }
        }

        private void SendPosition(Position position, Dictionary<string, string> additionalParameters = null)
        {
            var deviceId = GetDeviceId();
            // Without a device id nothing is queued, because each request is keyed by that id.
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return;
            }

            var posUpdate = new PositionUpdate();
            var configData = Config.ConfigData;

            // Add Values
            posUpdate.AddValue("version", protocolVersion);
            posUpdate.AddValue("devicename", Device.Name);
            posUpdate.AddValue("user-id", Config.UserId);
            posUpdate.AddValue("app-id", Config.AppId);

            // Altitude
            if (configData.IsAltitudeEnabled)
            {
                if (position.Altitude.HasValue)
                {
                    posUpdate.AddValue("altitude", position.Altitude.Value);
                    if (position.AltitudeAccuracy.HasValue)
                    {
                        posUpdate.AddValue("altitude-accuracy", position.AltitudeAccuracy.Value);
                    }
                }
            }

            // Heading
            if (configData.IsHeadingEnabled)
            {
                if (position.Heading.HasValue)
                {
                    posUpdate.AddValue("heading", position.Heading.Value);
                }
            }

            // Latitude + Longitude + Accuracy
            if (configData.IsLatitudeEnabled && GeoTools.IsValidLatitude(position.Latitude))
            {
                posUpdate.AddValue("latitude", position.Latitude);
            }
            if (configData.IsLongitudeEnabled && GeoTools.IsValidLongitude(position.Longitude))
            {
                posUpdate.AddValue("longitude", position.Longitude);
            }
            // Accuracy is sent whenever both coordinates are enabled, even if one of them failed
            // validation above.
            if (configData.IsLongitudeEnabled && configData.IsLatitudeEnabled)
            {
                if (position.Accuracy.HasValue)
                {
                    posUpdate.AddValue("accuracy", position.Accuracy.Value);
                }
            }

            // Speed
            if (configData.IsSpeedEnabled)
            {
                if (position.Speed.HasValue)
                {
                    posUpdate.AddValue("speed", position.Speed.Value);
                }
            }

            // Time
            posUpdate.AddValue("time", DateTime.Now);

            // Add additional parameters if any
            if (additionalParameters != null)
            {
                foreach (var key in additionalParameters.Keys)
                {
                    posUpdate.AddValue(key, additionalParameters[key]);
                }
            }

            // Finally add to queue
            var request = new PositionUpdateRequest();
            request.Add(deviceId, posUpdate);
            lock (queueLock)
            {
                PositionUpdates.Enqueue(request);
            }
            // Saved right after enqueueing, so the update survives an app exit before the upload
            // pass runs.
            SaveQueueToDisk();

            // Update in UI-Thread
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await SendQueuedPositionUpdates();
            });
        }

        /// <summary>
        /// A non-blank value stored under the UUID placeholder key wins. Otherwise
        /// Config.FallbackDeviceUUID is used, and it may itself be blank.
        /// </summary>
        private string GetDeviceId()
        {
            var storageService = Resolver.Resolve<IKeyValueStoreService>();
            var deviceId = storageService.Load(DefaultSettings.UrlPlaceholderDeviceUUID);
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                deviceId = Config.FallbackDeviceUUID;
            }

            return deviceId;
        }

        private async Task SendQueuedPositionUpdates()
        {
            // Failed requests are collected and re-enqueued only after the queue is drained, so a
            // failing request is not retried over and over within one pass.
            var failedRequests = new List<PositionUpdateRequest>();

            PositionUpdateRequest request;
            while (TryDequeueUpdate(out request))
            {
                try
                {
                    var success = await PerformDataUpload(Config.Url, request);
                    if (!success)
                    {
                        HandleBadRequest(failedRequests, request);
                    }
                }
                catch (Exception e)
                {
                    HandleBadRequest(failedRequests, request, e);
                }
            }

            // Finished is sent before failed requests are put back and before the queue is saved.
            MessagingCenter.Send(this, "Finished");

            foreach (var failedRequest in failedRequests)
            {
                lock (queueLock)
                {
                    PositionUpdates.Enqueue(failedRequest);
                }
            }

            if (failedRequests.Count > 0)
            {
                // The alert appears only while the app reports being online, after a 2 second
                // delay. It shows once per pass, no matter how many requests failed.
                if (BaseContentPage.Current.IsAppOnline)
                {
                    await Task.Delay(2000);
                    await ((Page)BaseContentPage.Current).DisplayAlert(
                        Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("ERROR_UNKOWN"),
                        Language.Language.Instance.GetText("OK"));
                }
            }

            // Persists the queue, including re-enqueued failures, so they are retried on the next
            // pass or after a restart.
            SaveQueueToDisk();
        }

        private void HandleBadRequest(List<PositionUpdateRequest> failedRequests, PositionUpdateRequest request, Exception e = null)
        {
            failedRequests.Add(request);
        }

        /// <summary>
        /// Only the URL's scheme, host and port reach SendData; path and query are dropped. A URL
        /// without an explicit port gets the scheme's default, such as 443 for https. A blank URL
        /// counts as a failed upload, so its request is kept for retry.
        /// </summary>
        private async Task<bool> PerformDataUpload(string url, object payload)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            var uri = new Uri(url);

            var tcpClient = Resolver.Resolve<ITcpClient>();
            return await tcpClient.SendData(uri.Scheme, uri.Host, uri.Port, payload);
        }
    }
}
