/*
 * Extends the map control with a list of points of interest and a list of routes, plus settings
 * and callbacks for pins, snapshots, clustering, auto zoom and camera focus. Assigning POIs or
 * Routes replaces the whole list and raises a property-changed notification by name, so edits made
 * inside a list go unnoticed unless POIsChanged is called. OnClickPopUp forwards a chosen point to
 * LongPopUpClick subscribers, wrapped in PoiEventArgs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedMap : Map
    {
        private List<MapPOI> pois { get; set; }
        private List<MapRoute> routes { get; set; }

        public List<MapPOI> POIs
        {
            get => pois;

            set
            {
                pois = value;
                POIsChanged();
            }
        }

        public List<MapRoute> Routes
        {
            get => routes;

            set
            {
                routes = value;
                OnPropertyChanged("Routes");
            }
        }

        /// <summary>
        /// Public so that code which edits the POIs list in place can raise the same "POIs"
        /// notification that the setter raises.
        /// </summary>
        public void POIsChanged()
        {
            OnPropertyChanged("POIs");
        }

        public string SnapshotStorageKey { get; set; }
        public bool ShouldTakeSnapshots { get; set; }
        public Func<MapPOI, Task> OnMarkerClickedFunc { get; set; }

        public event EventHandler LongPopUpClick;

        public void OnClickPopUp(MapPOI poi)
        {
            // The null-conditional call makes raising with no subscribers a no-op; handlers must
            // cast the args to PoiEventArgs to reach the point.
            LongPopUpClick?.Invoke(this, new PoiEventArgs() { Poi = poi });
        }

        public Action<bool> EnableAutoZoom { get; set; }
        public bool DeviceImgAsPin { get; set; }
        public bool ShowPinPopup { get; set; }
        public PinStyle PinStyle { get; set; } = new PinStyle();
        public PinButtonClickBehaviour PinButtonClickBehaviour { get; set; } = PinButtonClickBehaviour.Navigation;
        public bool ClusterMapMarkers { get; set; }
        public string CameraFocus { get; set; }


        public EnhancedMap() : base()
        {
        }

        public EnhancedMap(MapSpan region) : base(region)
        {
        }

    }

    public class PoiEventArgs : EventArgs
    {
        public MapPOI Poi { get; set; }
    }


}
