/*
 * Supplies device positions to the background sender, either from a position cached by a
 * continuous listener or from a one-off fix. The geolocator is resolved lazily, and its
 * PositionChanged handler is hooked on first access. While AlwaysListen is true, each event stores
 * a position in CurrentPosition, and GetPosition returns it. Otherwise GetPosition starts the
 * listener, waits for a fix and stops it again. Both paths retry fixes whose reported accuracy is
 * worse than the map default minimum.
 */
using System;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using XLabs.Platform.Services.GeoLocation;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class BackgroundSenderLocationService
    {
        IGeolocator geoLocator;
        BackgroundSenderConfig Config { get; set; }
        /// <summary>
        /// Resolution and the event hook happen together, so the handler is attached once, on the
        /// first read of this property.
        /// </summary>
        IGeolocator Geolocator
        {
            get
            {
                if (geoLocator == null)
                {
                    geoLocator = Resolver.Resolve<IGeolocator>();
                    geoLocator.PositionChanged += OnPositionChanged;
                }
                return geoLocator;
            }
        }

        private bool alwaysListen { get; set; }
        public bool AlwaysListen
        {
            get => alwaysListen;
            // Turning on starts the listener only when it is not already running and geolocation
            // is enabled. Turning off clears the cached position and stops the listener. Either
            // way the flag is stored, so AlwaysListen can be true with no listener running.
            set
            {
                if (value && !Geolocator.IsListening && Geolocator.IsGeolocationEnabled)
                {
                    CurrentPosition = null;
                    StartListening();
                }
                else if (!value)
                {
                    CurrentPosition = null;
                    Geolocator.StopListening();
                }

                alwaysListen = value;
            }
        }

        private Position CurrentPosition { get; set; }

        public bool IsGeolocationEnabled => Geolocator.IsGeolocationEnabled;

        public BackgroundSenderLocationService(BackgroundSenderConfig config)
        {
            Config = config;
        }

        public async Task<Position> GetPosition()
        {
            // A cached position is returned only in always-listen mode; a null cache falls through
            // to a fresh fix.
            if (AlwaysListen && CurrentPosition != null)
            {
                return CurrentPosition;
            }

            if (!AlwaysListen && !Geolocator.IsListening)
            {
                StartListening();
            }

            var position = await GetPositionWithAccuracyRequirementsAsync(Geolocator.SupportsHeading && Config.ConfigData.IsHeadingEnabled);

            if (!AlwaysListen)
            {
                Geolocator.StopListening();
            }

            return position;
        }

        private void StartListening()
        {
            var includeHeading = Geolocator.SupportsHeading && Config.ConfigData.IsHeadingEnabled;
            // The listener interval is Config.IntervalSeconds converted to milliseconds when it is
            // positive, so 30 seconds gives 30000. Zero or less keeps the map default.
            uint minTimeWindow = MapDefaults.ListenerMinTimeMillis;
            if (Config.IntervalSeconds > 0)
            {
                minTimeWindow = (uint)(Config.IntervalSeconds * 1000);
            }

            Geolocator.StartListening(minTimeWindow, MapDefaults.ListenerMinDistanceMeters, includeHeading);
        }

        private async void OnPositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                var newPosition = e.Position;
                if (!MeetsAccuracyRequirements(newPosition))
                {
                    //wait for better accuracy...
                    var includeHeading = Geolocator.SupportsHeading && Config.ConfigData.IsHeadingEnabled;
                    newPosition = await GetPositionWithAccuracyRequirementsAsync(includeHeading);
                }

                // The position is cached even if the retries ended without meeting the accuracy
                // limit.
                CurrentPosition = newPosition;
            }
            catch (TaskCanceledException)
            {
                // This is normal on app closing
            }
        }

        private async Task<Position> GetPositionWithAccuracyRequirementsAsync(bool includeHeading)
        {
            var position = await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout, includeHeading);
            int nrRetries = MapDefaults.MaximumRetriesForBetterAccuracy;

            // Exceptions from the first fix reach the caller, but failed retries are swallowed.
            // Each retry uses up one attempt whether it fails or not, and the last position is
            // returned even if it is still too inaccurate.
            while (!MeetsAccuracyRequirements(position) && nrRetries > 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(MapDefaults.RetryForBetterAccuracyDelaySeconds));
                try
                {
                    position = await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout, includeHeading);
                    nrRetries--;
                }
                catch
                {
                    nrRetries--;
                }
            }

            return position;
        }

        private bool MeetsAccuracyRequirements(Position position)
        {
            var meetsAccuracyRequirements = true;

            // A position with no accuracy value counts as good enough; otherwise its accuracy must
            // be at most MinimumAccuracyMeters.
            if (position.Accuracy.HasValue)
            {
                if (position.Accuracy.Value > MapDefaults.MinimumAccuracyMeters)
                {
                    meetsAccuracyRequirements = false;
                }
            }

            return meetsAccuracyRequirements;
        }
    }
}
