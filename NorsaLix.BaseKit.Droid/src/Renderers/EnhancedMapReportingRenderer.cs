/*
 * Renders an EnhancedMapReporting element on Android with Google Maps, either grouping its points
 * of interest into clusters through a ClusterManager or keeping them as Xamarin.Forms pins, chosen
 * by the element's ClusterMarkers flag. OnElementChanged captures the element and subscribes to
 * its property changes, and OnMapReady wires the info-window adapter, camera listener and, when
 * clustering, the cluster manager and renderer. A POIs change that arrives while NativeMap is null
 * is ignored. Each applied POIs change rebuilds the clustered items or moves the pins, and the
 * camera is framed around the points the first time there are any. Tapping a marker shows a popup
 * that GetInfoContents builds from the POI's name, cached device image and feature rows, fed to a
 * ListView through MapReportingListAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Widget;
using Com.Google.Maps.Android.Clustering;
using NorsaLix.BaseKit.Droid.Tools;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using System.Globalization;
using Xamarin.Essentials;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Utils.Tools;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.DTOs.Reporting;
using Android.Graphics;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class EnhancedMapReportingRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, ClusterManager.IOnClusterClickListener, ClusterManager.IOnClusterItemClickListener, GoogleMap.IOnCameraChangeListener
    {
        const string pathLastUserPosition = "lastuserreportingposition";
        /// <summary>
        /// True until the first POI refresh that has at least one coordinate, and cleared then even
        /// when FocusUserPosition stops the camera from moving.
        /// </summary>
        bool initialZoom;

        global::Android.Gms.Maps.GoogleMap _map;

        ClusterManager _clusterManager;

        ReportingClusterRenderer _clusterRenderer;

        Context _context;

        IGeolocator Geolocator { get; set; }

        public string _pinColor;

        /// <summary>
        /// Downloaded device images keyed by the POI's raw IconUrl, so a later popup for the same
        /// URL shows its image at once instead of downloading it again.
        /// </summary>
        public Dictionary<string, Bitmap> IconUrlToBitmap { get; set; }

        public EnhancedMapReporting EnhancedMap { get; set; }

        /// <summary>
        /// Marker whose info window was most recently built; OnPropertyChanged checks it to skip a
        /// POI refresh while that window is open.
        /// </summary>
        Marker _lastMarkerOpened;

        public EnhancedMapReportingRenderer(Context context) : base(context)
        {
            _context = context;
            initialZoom = true;

            IconUrlToBitmap = new Dictionary<string, Bitmap>();
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            Element.PropertyChanged += OnPropertyChanged;

            // EnhancedMap is set only when there was no previous element, and it stays null if the
            // new element is not an EnhancedMapReporting; UpdatePOIs then has nothing to do.
            if (e.OldElement == null)
            {
                EnhancedMap = e.NewElement as EnhancedMapReporting;
            }
        }

        private bool showPinFirstTime = false;
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            var options = new GoogleMapOptions()
               .InvokeMapType((int)GoogleMap.MapTypeNormal)
               .InvokeZoomControlsEnabled(true)
               .InvokeMapToolbarEnabled(true)
               .InvokeZoomGesturesEnabled(true)
               .InvokeRotateGesturesEnabled(true)
               .InvokeCompassEnabled(true);


            // With this renderer as the adapter, GetInfoWindow returns null so the default frame
            // is kept, and GetInfoContents supplies the body.
            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.SetOnCameraChangeListener(this);


            // Removing the handler before adding it keeps a single subscription if OnMapReady runs
            // more than once.
            NativeMap.InfoWindowClick -= NativeMap_InfoWindowClick;
            NativeMap.InfoWindowClick += NativeMap_InfoWindowClick;

            if (EnhancedMap != null && EnhancedMap.ClusterMarkers)
            {

                _clusterManager = new ClusterManager(_context, map);
                _clusterManager.SetOnClusterClickListener(this);
                _clusterManager.SetOnClusterItemClickListener(this);
                // The cluster manager takes camera-idle and marker-click events so it can
                // re-cluster after the camera moves and route taps to the cluster listeners.
                // ReportingClusterRenderer's constructor registers these on the map again and
                // makes itself the cluster-click listener, replacing this renderer.
                map.SetOnCameraIdleListener(_clusterManager);
                _clusterManager.SetAnimation(false);
                map.SetOnMarkerClickListener(_clusterManager);
                _clusterRenderer = new ReportingClusterRenderer(Context, NativeMap, _clusterManager);

                _clusterManager.Renderer = _clusterRenderer;
            }

            _map = map;
        }


        /// <summary>
        /// Marker titles hold POI ids, because cluster item titles and pin labels are both set from
        /// the POI's Id. InformativePopUp uses the title to look up the POI, while MapApp opens an
        /// external map at the marker position, formatted with the invariant culture so the decimal
        /// separator is always a dot.
        /// </summary>
        private void NativeMap_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            if (EnhancedMap.PinButtonClickBehaviour == PinButtonClickBehaviour.MapApp)
            {
                var uri = $"http://maps.google.com/maps?q={e.Marker.Position.Latitude.ToString(CultureInfo.InvariantCulture)}" + "," + $"{e.Marker.Position.Longitude.ToString(CultureInfo.InvariantCulture)}";
                Launcher.OpenAsync(new Uri(uri));
            }
            else if (EnhancedMap.PinButtonClickBehaviour == PinButtonClickBehaviour.InformativePopUp)
            {
                var poi = EnhancedMap.GetPoiWithUUID(e.Marker.Title);

                if (poi != null)
                {
                    EnhancedMap.OnClickPopUp(poi);
                }
            }
        }


        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (NativeMap == null)
                return;

            if (e.PropertyName == "POIs" || e.PropertyName == "Routes")
            {
                // Only a POIs change does any work here.
                if (e.PropertyName == "POIs")
                {

                    // Both flags are written inside the main-thread callback and read after the
                    // wait below.
                    bool isInfoWindowShown = false;
                    bool waitFlag = false;


                    // The open-window check touches the native marker, so it runs on the main
                    // thread. An open window is shown again to refresh its snapshot, and the
                    // refresh below is skipped so the markers are not rebuilt under it.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (_lastMarkerOpened != null && _lastMarkerOpened.IsInfoWindowShown)
                        {
                            isInfoWindowShown = true;
                        }

                        if (isInfoWindowShown)
                        {
                            _lastMarkerOpened.ShowInfoWindow();
                        }
                        waitFlag = true;
                    });

                    // This waits until the main-thread check finishes. If this handler itself
                    // runs on the main thread, the check has already run inline.
                    while (!waitFlag)
                    {
                        global::System.Threading.Tasks.Task.Delay(50).Wait();
                    }

                    // While a window is open the new POI data is not applied; it waits for a later
                    // change that arrives with no window showing.
                    if (!isInfoWindowShown)
                    {
                        UpdatePOIs();
                    }
                }
            }
        }



        /// <summary>
        /// Applies EnhancedMap.POIs to the map, but only when some POI reports a moved position or
        /// the map shows nothing yet (no clustered markers, or no pins). In clustered mode all
        /// items are cleared and rebuilt. Otherwise existing pins, matched by label to the POI id,
        /// are moved, and missing pins are added. Every POI's coordinates feed the camera framing.
        /// </summary>
        private void UpdatePOIs()
        {
            List<LatLng> latlanglist;
            LatLngBounds.Builder builder;

            List<ReportingClusterItem> items;

            if (EnhancedMap == null || EnhancedMap.POIs == null)
                return;

            if (EnhancedMap.POIs.Values.Any(v => v.isUpdatedPosition == true) || ((EnhancedMap.ClusterMarkers && _clusterManager.MarkerCollection.Markers.Count == 0) || (!EnhancedMap.ClusterMarkers && EnhancedMap.Pins.Count == 0)))
            {
                latlanglist = new List<LatLng>();
                builder = new LatLngBounds.Builder();
                items = new List<ReportingClusterItem>();

                // Clearing first rebuilds the items from scratch, so a POI that is no longer in
                // POIs disappears from the map.
                if (EnhancedMap.ClusterMarkers)
                    _clusterManager.ClearItems();

                foreach (var poi in EnhancedMap.POIs)
                {
                    if (EnhancedMap.ClusterMarkers)
                    {
                        // A POI needs both coordinates non-zero unless its status changed, because
                        // && binds tighter than ||. For example, (0, 12.5) is skipped while
                        // isUpdatedStatus is false.
                        if (Math.Abs(poi.Value.Latitude) > Double.Epsilon && Math.Abs(poi.Value.Longitude) > Double.Epsilon || poi.Value.isUpdatedStatus)
                        {
                            ReportingClusterItem item = null;
                            // The color defaults to red, or to PinOfflineColor when set. It takes
                            // the first status entry's PinColor only when the entry whose
                            // DeviceUid equals the POI key reports ONLINE.
                            var color = string.IsNullOrEmpty(poi.Value.PinOfflineColor) ? Xamarin.Forms.Color.Red : Xamarin.Forms.Color.FromHex(poi.Value.PinOfflineColor);
                            // We figure out the status of every device in one pin.
                            if (poi.Value.StatusFeatureList.Count > 0)
                            {
                                // SingleOrDefault throws InvalidOperationException if two status
                                // entries share the POI key.
                                MapPOIStatusValue statusDevice = poi.Value.StatusFeatureList.SingleOrDefault(x => x.DeviceUid.Equals(poi.Key));
                                if (statusDevice != null && statusDevice.DeviceStatus.Equals("ONLINE") && !string.IsNullOrEmpty(poi.Value.StatusFeatureList.First().PinColor))
                                {
                                    color = Xamarin.Forms.Color.FromHex(poi.Value.StatusFeatureList.First().PinColor);
                                }
                            }
                            item = new ReportingClusterItem(poi.Value.Id, poi.Value.Latitude, poi.Value.Longitude, poi.Value.IconUrl, color);
                            items.Add(item);
                        }
                    }
                    else
                    {
                        // Unlike the clustered branch, a position also needs isUpdatedPosition. A
                        // status change alone still enters, and the pin is then placed at the
                        // POI's coordinates whatever they are.
                        if (Math.Abs(poi.Value.Latitude) > Double.Epsilon && Math.Abs(poi.Value.Longitude) > Double.Epsilon && poi.Value.isUpdatedPosition || poi.Value.isUpdatedStatus)
                        {
                            var pin = EnhancedMap.Pins.FirstOrDefault(p => p.Label.ToString().Equals(poi.Value.Id));

                            if (pin != null)
                            {
                                var color = string.IsNullOrEmpty(poi.Value.PinOfflineColor) ? Xamarin.Forms.Color.Red : Xamarin.Forms.Color.FromHex(poi.Value.PinOfflineColor);
                                // We figure out the status of every device in one pin.
                                if (poi.Value.StatusFeatureList.Count > 0)
                                {
                                    MapPOIStatusValue statusDevice = poi.Value.StatusFeatureList.SingleOrDefault(x => x.DeviceUid.Equals(poi.Key));
                                    if (statusDevice != null && statusDevice.DeviceStatus.Equals("ONLINE") && !string.IsNullOrEmpty(poi.Value.StatusFeatureList.First().PinColor))
                                    {
                                        color = Xamarin.Forms.Color.FromHex(poi.Value.StatusFeatureList.First().PinColor);
                                    }
                                }
                                pin.Position = new Xamarin.Forms.Maps.Position(poi.Value.Latitude, poi.Value.Longitude);
                            }
                            else
                            {
                                // A POI without a pin gets one labelled with its id, which becomes
                                // the marker title that GetPoiWithUUID looks up.
                                var newPin = new Pin()
                                {
                                    Label = poi.Value.Id,
                                    Position = new Xamarin.Forms.Maps.Position(poi.Value.Latitude, poi.Value.Longitude)
                                };

                                EnhancedMap.Pins.Add(newPin);
                            }
                        }
                    }
                    // Every POI is added here, including ones filtered out above.
                    latlanglist.Add(new LatLng(poi.Value.Latitude, poi.Value.Longitude));

                }

                // Cluster items are added and re-clustered on the main thread because the cluster
                // manager draws native markers.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (EnhancedMap.ClusterMarkers)
                    {
                        _clusterManager.AddItems(items);
                        _clusterManager.Cluster();
                    }

                    // The camera is framed only once. When FocusUserPosition is set the camera is
                    // left alone, but the flag is still cleared.
                    if (initialZoom && latlanglist.Count > 0)
                    {
                        if (!EnhancedMap.FocusUserPosition)
                        {
                            animateCameraZooming(latlanglist, builder);
                        }
                        initialZoom = false;
                    }


                });
            }
        }

        /// <summary>
        /// A single point gets a fixed zoom of 12 centred on it, since bounds around one point have
        /// no extent. Two or more points are fitted into bounds.
        /// </summary>
        private void animateCameraZooming(List<LatLng> latlanglist, LatLngBounds.Builder builder)
        {
            if (latlanglist.Count == 1)
            {
                AnimateZoomingOfOnePin(latlanglist, builder);
            }
            else
            {
                AnimateZoomingOfMultiplePins(latlanglist, builder);
            }
        }

        /// <summary>
        /// The 200-pixel padding keeps edge markers clear of the view border. Build throws when no
        /// point was included, which the caller's count check prevents.
        /// </summary>
        private void AnimateZoomingOfMultiplePins(List<LatLng> latlanglist, LatLngBounds.Builder builder)
        {
            foreach (LatLng ltlng in latlanglist)
            {
                builder.Include(ltlng);
            }

            var latlongBounds = builder.Build();
            var cu = CameraUpdateFactory.NewLatLngBounds(latlongBounds, 200);

            NativeMap.AnimateCamera(cu);
        }

        private void AnimateZoomingOfOnePin(List<LatLng> latlanglist, LatLngBounds.Builder builder)
        {
            var cu = CameraUpdateFactory.NewLatLngZoom(latlanglist[0], (float)12);
            NativeMap.AnimateCamera(cu);
        }

        /// <summary>
        /// Builds the popup body for a marker whose title is a POI id, and returns null when no POI
        /// matches or no inflater is available. The map draws the returned view as a static
        /// snapshot, so an image downloaded later is set on the view and the window is shown again
        /// to redraw it. The rows are the POI's features, then, when ShowStatusInPopup is on and
        /// statuses exist, this device's pin feature values and a closing status row.
        /// </summary>
        public global::Android.Views.View GetInfoContents(Marker marker)
        {
            _lastMarkerOpened = marker;
            MapReportingPOI infoPOI = EnhancedMap.GetPoiWithUUID(marker.Title);
            if (infoPOI != null)
            {
                var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
                if (inflater != null)
                {
                    global::Android.Views.View view;

                    view = inflater.Inflate(Resource.Layout.MapReportingPopup, null);


                    // An empty device name hides its text view instead of leaving a blank line.
                    if (string.IsNullOrEmpty(infoPOI.DeviceName))
                    {
                        TextView deviceName = view.FindViewById<TextView>(Resource.Id.devicename);
                        deviceName.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        var title = view.FindViewById<TextView>(Resource.Id.devicename);
                        title.Text = infoPOI.DeviceName;
                    }

                    if (EnhancedMap.ShowDeviceImage == true)
                    {
                        // A cached bitmap is used directly. Otherwise the download below runs, and
                        // the popup first appears without an image.
                        if (!string.IsNullOrWhiteSpace(infoPOI.IconUrl) && IconUrlToBitmap.ContainsKey(infoPOI.IconUrl))
                        {
                            var img = view.FindViewById<ImageView>(Resource.Id.deviceIcon);
                            Bitmap asd = IconUrlToBitmap[infoPOI.IconUrl];
                            img.SetImageBitmap(asd);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // The cache is checked again because another popup may have stored
                                // this URL before this callback ran.
                                if (!string.IsNullOrWhiteSpace(infoPOI.IconUrl) && !IconUrlToBitmap.ContainsKey(infoPOI.IconUrl))
                                {
                                    var uriImg = UITools.GetImageUri(PatternMatcher.ReplaceValues(infoPOI.IconUrl));
                                    // The bitmap is requested at 100 by 100. A null result caches
                                    // nothing and leaves the popup without an image, so the next
                                    // opening tries again.
                                    var asd = await AndroidImageTools.GetBitmapFromUrl(uriImg.AbsoluteUri, 100, 100);
                                    if (asd == null)
                                        return;
                                    IconUrlToBitmap[infoPOI.IconUrl] = asd;

                                    var fff = view.FindViewById<ImageView>(Resource.Id.deviceIcon);
                                    fff.SetImageBitmap(asd);

                                    // The window is reopened only when it is still open, so its
                                    // snapshot is taken again with the image.
                                    if (marker != null && marker.IsInfoWindowShown)
                                    {
                                        try
                                        {
                                            marker.ShowInfoWindow();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                }
                            });
                        }
                    }
                    else
                    {
                        // With ShowDeviceImage off, the image view is collapsed.
                        ImageView img = view.FindViewById<ImageView>(Resource.Id.deviceIcon);
                        img.Visibility = Android.Views.ViewStates.Gone;
                    }

                    var listItems = new List<TableItem>();

                    foreach (var item in infoPOI.FeatureList)
                    {
                        listItems.Add(new TableItem(item.FeaturePrefix, item.FeatureValue, item.FeaturePostfix));
                    }

                    if (infoPOI.ShowStatusInPopup && infoPOI.StatusFeatureList.Count > 0)
                    {
                        // The status label and value come from the first status entry, not from
                        // the entry that matches this POI.
                        var lableStatus = infoPOI.StatusFeatureList.First().DeviceStatusLabel;
                        var valueStatus = infoPOI.StatusFeatureList.First().DeviceStatus;

                        foreach (var item in infoPOI.StatusFeatureList)
                        {
                            // Only entries for this POI's own device that have a value add rows.
                            if (item.DeviceUid.Equals(infoPOI.Id) && !string.IsNullOrEmpty(item.PinFeatureValue))
                            {
                                listItems.Add(new TableItem(item.FeaturePrefix, item.PinFeatureValue, item.FeaturePostfix));
                            }
                        }

                        listItems.Add(new TableItem(lableStatus + ":", valueStatus, ""));
                    }


                    global::Android.Widget.ListView listView = view.FindViewById<global::Android.Widget.ListView>(Resource.Id.listView);

                    // The adapter inflates rows through the activity found from the renderer's
                    // context.
                    listView.Adapter = new MapReportingListAdapter(this.Context.GetActivity(), listItems);



                    return view;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {
            // Stops parent views such as scroll containers from intercepting gestures, so pans and
            // zooms reach the map.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Returning null keeps the default window frame and makes the map call GetInfoContents for
        /// the body.
        /// </summary>
        public global::Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Returning false leaves the tap to the default handling.
        /// </summary>
        public bool OnClusterClick(Com.Google.Maps.Android.Clustering.ICluster p0)
        {
            return false;
        }

        /// <summary>
        /// Returning false lets the default marker behaviour run, which opens the info window built
        /// by GetInfoContents.
        /// </summary>
        public bool OnClusterItemClick(Java.Lang.Object p0)
        {
            return false;
        }

        /// <summary>
        /// When only the selected device is shown and clustering left exactly one marker, that
        /// marker's window is opened on the first camera change that finds it, once per renderer.
        /// </summary>
        public void OnCameraChange(CameraPosition position)
        {
            if (EnhancedMap.OnlyShowSelectedDevice && !showPinFirstTime && _clusterManager != null && _clusterManager.MarkerCollection.Markers.Count == 1)
            {
                showPinFirstTime = true;
                _clusterManager.MarkerCollection.Markers.First().ShowInfoWindow();
            }
        }


    }

    /// <summary>
    /// Feeds TableItem rows to the popup ListView, drawing each as one text line. GetItem returns
    /// null, so rows are read through the indexer or GetTableItem.
    /// </summary>
    public class MapReportingListAdapter : BaseAdapter<TableItem>
    {
        private List<TableItem> items;
        private Android.App.Activity context;
        public MapReportingListAdapter(Android.App.Activity context, List<TableItem> items)
        {
            this.context = context;
            this.items = items;
        }
        public override TableItem this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public TableItem GetTableItem(int position)
        {
            return items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
        {
            var item = items[position];
            var view = convertView;
            // A recycled row view is reused, and a new one is inflated only when none is offered.
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.PopupItem, null);
            // For example, prefix "Temp", value "21" and postfix "C" give "Temp 21 C"; an empty
            // postfix leaves a trailing space.
            view.FindViewById<TextView>(Resource.Id.content).Text = (item.prefix + " " + item.value + " " + item.postfix);
            view.SetPadding(0, 0, 0, 0);
            return view;
        }
    }

    /// <summary>
    /// One popup row. The status row uses a label ending in a colon and an empty postfix.
    /// </summary>
    public class TableItem
    {
        public string prefix;
        public string value;
        public string postfix;
        public TableItem(string prefix, string value, string postfix)
        {
            this.prefix = prefix;
            this.value = value;
            this.postfix = postfix;
        }
    }
}
