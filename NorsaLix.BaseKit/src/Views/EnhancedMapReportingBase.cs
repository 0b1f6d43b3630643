/*
 * A map control for reporting that keeps points of interest in a dictionary keyed by UUID and trip
 * routes in a list, and raises a named property-changed notification whenever either collection is
 * replaced. The constructor installs an empty dictionary, so lookups by UUID work from the start,
 * and then moves the map to a default region taken from MapDefaults. Pin, clustering, snapshot and
 * zoom options are plain properties. OnClickPopUp relays a tapped point to LongPopUpClick
 * subscribers, wrapped in ReportingPoiEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedMapReportingBase : Map
    {
        private Dictionary<string, MapReportingPOI> pois { get; set; }
        private List<TripRendererDTO> routes { get; set; }
        public PinButtonClickBehaviour PinButtonClickBehaviour { get; set; } = PinButtonClickBehaviour.Navigation;
        public bool ClusterMarkers { get; set; } = false;
        public bool ShowDeviceImage { get; set; } = false;
        public bool OnlyShowSelectedDevice { get; set; } = false;

        public string SnapshotStorageKey { get; set; }
        public bool ShouldTakeSnapshots { get; set; }

        public Action<bool> EnableAutoZoom { get; set; }

        public Func<MapPOI, Task> OnMarkerClickedFunc { get; set; }

        public event EventHandler LongPopUpClick;
        public bool DeviceImgAsPin { get; set; }
        public bool ShowPinPopup { get; set; }
        public PinStyle PinStyle { get; set; } = new PinStyle();

        public Dictionary<string, MapReportingPOI> POIs
        {
            get => pois;

            set
            {
                pois = value;
                POIsChanged();
            }
        }

        public List<TripRendererDTO> Routes
        {
            get => routes;

            set
            {
                routes = value;
                RoutesChanged();
            }
        }

        public EnhancedMapReportingBase() : base()
        {
            // Assigned through the property so that the change notification fires; GetPoiWithUUID
            // calls ContainsKey on POIs and relies on it being non-null.
            this.POIs = new Dictionary<string, MapReportingPOI>();

            this.SetMapInitialPosition();
        }

        public void POIsChanged()
        {
            OnPropertyChanged("POIs");
        }

        public void RoutesChanged()
        {
            OnPropertyChanged("Routes");
        }

        /// <summary>
        /// Returns null both for a null uuid and for an unknown one, so callers can't tell the two
        /// apart. The null check comes first because Dictionary throws on null keys.
        /// </summary>
        public MapReportingPOI GetPoiWithUUID(string uuid)
        {
            if (uuid != null && this.POIs.ContainsKey(uuid))
            {
                return this.POIs[uuid];
            }
            return null;
        }

        public void OnClickPopUp(MapReportingPOI poi)
        {
            LongPopUpClick?.Invoke(this, new ReportingPoiEventArgs() { Poi = poi });
        }

        /// <summary>
        /// Centres the map on the default coordinates and uses the no-position radius.
        /// FromCenterAndRadius turns the radius in metres into a span around that centre.
        /// </summary>
        private void SetMapInitialPosition()
        {
            double radius = MapDefaults.InitialRadiusNoPosition;

            // The MapPOI only carries the two coordinates into the Position built below.
            MapPOI initialPosition = new MapPOI() { Latitude = MapDefaults.InitialLatitude, Longitude = MapDefaults.InitialLongitude };

            MapSpan initialRegion = MapSpan.FromCenterAndRadius(new Position(initialPosition.Latitude, initialPosition.Longitude), Distance.FromMeters(radius));

            this.MoveToRegion(initialRegion);
        }
    }

    public class ReportingPoiEventArgs : EventArgs
    {
        public MapReportingPOI Poi { get; set; }
    }
}
