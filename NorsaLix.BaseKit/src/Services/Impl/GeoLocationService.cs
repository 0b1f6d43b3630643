/*
 * Reads the user's current position through the XLabs geolocator resolved at construction, stores
 * it as the last known position and returns it as a MapPOI. When geolocation is disabled, it shows
 * a localized alert on the current page and returns null, so callers must handle null.
 */
using System;
using Xamarin.Forms;
using NorsaLix.BaseKit.DTOs;
using System.Threading.Tasks;
using XLabs.Ioc;
using XLabs.Platform.Services.GeoLocation;
using NorsaLix.BaseKit.Pages;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class GeoLocationService
    {
        private IGeolocator Geolocator { get; set; }

        public GeoLocationService()
        {
            Geolocator = Resolver.Resolve<IGeolocator>();
        }

        public async Task<MapPOI> GetUserPosition()
        {
            if (Geolocator.IsGeolocationEnabled)
            {
                bool deactivateGeolocatorAfterUsage = false;
                // The listener is started only when nothing else has started it, and only in that
                // case is it stopped afterwards, so a listener owned by other code keeps running.
                if (!Geolocator.IsListening)
                {
                    deactivateGeolocatorAfterUsage = true;
                    Geolocator.StartListening(MapDefaults.ListenerMinTimeMillis, MapDefaults.ListenerMinDistanceMeters);
                }

                XLabs.Platform.Services.GeoLocation.Position position;
                try
                {
                    position = await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout);
                }
                finally
                {
                    // The finally block stops the listener even when GetPositionAsync throws; the
                    // exception still reaches the caller and nothing is saved.
                    if (deactivateGeolocatorAfterUsage)
                    {
                        Geolocator.StopListening();
                    }
                }
                var currentPosition = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude);

                var ret = new MapPOI();
                ret.Latitude = position.Latitude;
                ret.Longitude = position.Longitude;

                // A separate MapPOI with the same coordinates is persisted under
                // LastUserPositionPath, so the returned object and the saved one are distinct
                // instances.
                Resolver.Resolve<IDataPersistenceService>().Save<MapPOI>(DefaultSettings.LastUserPositionPath,
                    new MapPOI()
                    {
                        Latitude = position.Latitude,
                        Longitude = position.Longitude
                    });

                return ret;
            }
            else
            {
                await BaseContentPage.Current.DisplayAlert(Language.Language.Instance.GetText("GEOLOCATION-TITLE"),
                    Language.Language.Instance.GetText("GEOLOCATION-DISABLED"),
                    Language.Language.Instance.GetText("CANCEL"));
                return null;
            }
        }
    }
}
