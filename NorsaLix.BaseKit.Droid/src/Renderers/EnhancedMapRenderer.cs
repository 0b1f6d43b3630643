/*
 * Renders an EnhancedMap on Google Maps for Android. Once the native map is ready, it wires a
 * ClusterManager with an ExtendedClusterRenderer. Whenever the Forms element raises a POIs or
 * Routes property change, it redraws the clustered POI markers and route polylines, then fits the
 * camera to them. Marker and info-window clicks are resolved through MarkerIdToPOIMapping back to
 * the element's callbacks, and the info window is built from that mapping and the POIToBitmap
 * icons. When snapshots are enabled, SnapshotContainer and MapLoadedCallback store a bitmap of the
 * map under a key after rendering completes. Property changes are ignored until NativeMap exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using Com.Google.Maps.Android.Clustering;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.EqualityComparer;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Views;
using XLabs.Ioc;
using Color = Xamarin.Forms.Color;
using Math = System.Math;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Droid.Tools;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    /// <summary>
    /// Acts as its own info-window adapter. GetInfoWindow returns null, so Google Maps keeps its
    /// default frame and asks GetInfoContents only for the body.
    /// </summary>
    public class EnhancedMapRenderer :
       Xamarin.Forms.Maps.Android.MapRenderer, GoogleMap.IInfoWindowAdapter, GoogleMap.IOnInfoWindowClickListener
    {
        private MapView MapView { get; set; }

        public EnhancedMap EnhancedMap { get; set; }

        /// <summary>
        /// Filled by UpdateRoutes, ordered by the Id of each route's first point. The drawing loop
        /// there iterates EnhancedMap.Routes, not this list.
        /// </summary>
        public List<MapRoute> sortedRoutes;

        /// <summary>
        /// Polylines drawn for the current routes, kept so the next UpdateRoutes call can take them
        /// off the map.
        /// </summary>
        private List<Polyline> routePolylines = new List<Polyline>();

        /// <summary>
        /// Downloaded 100x100 icons keyed by POI object, filled asynchronously on the main thread.
        /// An info window opened before a download finishes falls back as described in
        /// GetInfoContents.
        /// </summary>
        public Dictionary<MapPOI, Bitmap> POIToBitmap { get; set; }

        /// <summary>
        /// Maps a native marker Id to its POI. The marker-click and info-window handlers resolve
        /// POIs only through this map. It is cleared on every PinWithLabel refresh and on every
        /// route refresh that has routes.
        /// </summary>
        public Dictionary<string, MapPOI> MarkerIdToPOIMapping { get; set; }

        ClusterManager clusterManager { get; set; }
        ExtendedClusterRenderer clusterRenderer { get; set; }

        /// <summary>
        /// Receives bitmaps from GoogleMap.Snapshot. Its storage key is set in OnMapReady before
        /// the first snapshot request.
        /// </summary>
        public SnapshotContainer snapshotContainer = new SnapshotContainer();

        /// <summary>
        /// Its saveSnapshot action is assigned in OnMapReady before the callback is registered with
        /// the map.
        /// </summary>
        public MapLoadedCallback mapLoadedCallback = new MapLoadedCallback();

        public EnhancedMapRenderer(Android.Content.Context context) : base(context)
        {
            MarkerIdToPOIMapping = new Dictionary<string, MapPOI>();
            POIToBitmap = new Dictionary<MapPOI, Bitmap>();
        }

        public EnhancedMapRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            MarkerIdToPOIMapping = new Dictionary<string, MapPOI>();
            POIToBitmap = new Dictionary<MapPOI, Bitmap>();
        }

        public bool ClusterMapMarkers => EnhancedMap.ClusterMapMarkers;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            // Routes the element's property changes to OnPropertyChanged, which redraws on POIs
            // and Routes changes.
            Element.PropertyChanged += OnPropertyChanged;

            // Only on first attachment: keeps the typed element and requests the native map.
            // OnMapReady then builds clustering and the listeners that every update relies on.
            if (e.OldElement == null)
            {
                EnhancedMap = e.NewElement as EnhancedMap;
                MapView = Control;
                MapView.GetMapAsync(this);
            }
        }

        #region MapFixes

        /// <summary>
        /// Fits the camera to the content. With two or more POIs it frames either the non-zero POIs
        /// or, when routes exist, every route point. A single POI gets zoom 12, optionally shifted.
        /// With no POIs the camera is left alone even if routes exist.
        /// </summary>
        private void ZoomToCenter()
        {
            List<LatLng> latlanglist = new List<LatLng>();
            var builder = new LatLngBounds.Builder();
            if (EnhancedMap.POIs.Count > 1)
            {
                if (EnhancedMap.Routes == null || EnhancedMap.Routes.Count == 0)
                {                                         

                    EnhancedMap.POIs.ForEach(poi =>
                    {
                        // A coordinate of exactly 0 on either axis counts as unset, so such a POI
                        // is left out of the bounds.
                        if (Math.Abs(poi.Latitude) > Double.Epsilon && Math.Abs(poi.Longitude) > Double.Epsilon)
                        {
                            latlanglist.Add(new LatLng(poi.Latitude, poi.Longitude));
                        }
                    });
                    animateCameraZooming(latlanglist, builder);

                }
                else if (EnhancedMap.Routes != null)
                {
                    // Route points are added without the zero-coordinate check applied to POIs.
                    EnhancedMap.Routes.ForEach(route =>
                    {
                        route.Points.ForEach(poi =>
                        {
                            latlanglist.Add(new LatLng(poi.Latitude, poi.Longitude));
                        });
                    });
                    animateCameraZooming(latlanglist, builder);
                }
            }

            else if (EnhancedMap.POIs.Count == 1)
            {
                var poi = EnhancedMap.POIs[0];
                if (Math.Abs(poi.Latitude) > Double.Epsilon && Math.Abs(poi.Longitude) > Double.Epsilon)
                {
                    var latlang = new LatLng(poi.Latitude, poi.Longitude);
                    // Moving first makes Projection reflect the zoom-12 view that the bottom shift
                    // below is measured in.
                    NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latlang, 12));
                    // Focus "bottom" (any case) subtracts half of EnhancedMap.Height from the
                    // POI's screen y and recenters there. For example, a POI at screen y 800 with
                    // Height 600 gives a center at y 500, so the POI sits 300 below center.
                    if (EnhancedMap.CameraFocus.ToLower() == "bottom")
                    {
                        var mapView = NativeMap.Projection;
                        var location = new LatLng(poi.Latitude, poi.Longitude);
                        var point = mapView.ToScreenLocation(location);
                        Android.Graphics.Point newpoint = new Android.Graphics.Point(point.X, (int)(point.Y - EnhancedMap.Height / 2));
                        latlang = mapView.FromScreenLocation(newpoint);
                        NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latlang, 12));
                    }
                }
            }
        }


        /// <summary>
        /// Adds every point to the builder and animates to the bounds with 200 px padding. An
        /// empty list, which happens when every POI has zero coordinates, leaves the camera as is.
        /// </summary>
        private void animateCameraZooming(List<LatLng> latlanglist, LatLngBounds.Builder builder)
        {
            if (latlanglist.Count == 0)
            {
                return;
            }
            foreach (var item in latlanglist)
            {
                builder.Include(item);
            }
            var bounds = builder.Build();
            var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, 200);
            NativeMap.AnimateCamera(cameraUpdate);
        }

        #endregion


        #region Update MapData

        /// <summary>
        /// PinWithLabel takes the rebuild path, which clears everything and re-adds it. Other pin
        /// types update existing markers in place.
        /// </summary>
        private void UpdatePOIs()
        {
            if (EnhancedMap.PinStyle.Type == PinType.PinWithLabel)
            {
                UpdatePOIsOld();
            }
            else
            {
                UpdatePOIsNew();
            }
        }

        /// <summary>
        /// Updates in place. A POI whose Name matches the title of an already rendered marker moves
        /// that marker and re-renders it; otherwise a new cluster item is added. Nothing is cleared
        /// here, so items from earlier lists stay. Icons are fetched only when device images are
        /// not used as pins.
        /// </summary>
        private void UpdatePOIsNew()
        {
            if (EnhancedMap.POIs != null)
            {
                EnhancedMap.POIs.ForEach(poi =>
                {
                    if (Math.Abs(poi.Latitude) > Double.Epsilon && Math.Abs(poi.Longitude) > Double.Epsilon)
                    {
                        if (clusterManager != null)
                        {
                            // The item carries its POI and icon URL so the cluster renderer can
                            // draw the pin from them.
                            var clusterItem = new ClusterItem(poi.Latitude, poi.Longitude, poi.Name) { IconUrl = poi.IconUrl, poi = poi };

                            if (clusterManager.MarkerCollection.Markers.FirstOrDefault(x => x.Title == poi.Name) == null)
                            {
                                clusterManager.AddItem(clusterItem);
                            }
                            else
                            {
                                var marker = clusterManager.MarkerCollection.Markers.FirstOrDefault(x => x.Title == poi.Name);
                                marker.Position = new LatLng(poi.Latitude, poi.Longitude);
                                clusterRenderer.TriggerMarkerRendering(clusterItem, marker);
                            }

                        }

                        // The icon download is posted to the main thread and awaited there, so
                        // POIToBitmap fills in after this loop has moved on.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!EnhancedMap.DeviceImgAsPin && !String.IsNullOrWhiteSpace(poi.IconUrl))
                            {
                                Bitmap bitmap = null;
                                var imageUri = UITools.GetImageUri(PatternMatcher.ReplaceValues(poi.IconUrl));
                                bitmap = await AndroidImageTools.GetBitmapFromUrl(poi.IconUrl, 100, 100);
                                POIToBitmap[poi] = bitmap;
                            }
                        });
                    }
                });

                // With exactly one POI, opens the info window of the first marker that already
                // exists at this point.
                if (EnhancedMap.POIs.Count() == 1)
                {
                    var marker = clusterManager.MarkerCollection.Markers.FirstOrDefault();
                    if (marker != null)
                    {
                        marker.ShowInfoWindow();
                    }

                }

                // Cluster applies the item changes made above. ZoomToCenter then frames the POIs.
                clusterManager.Cluster();
                EnhancedMap.EnableAutoZoom(true);
                ZoomToCenter();
            }
        }

        /// <summary>
        /// Rebuilds from scratch. It clears the marker mapping, the icons and the cluster items,
        /// then adds one cluster item per non-zero POI and queues that POI's icon download. Unlike
        /// the in-place path, a missing clusterManager skips every POI.
        /// </summary>
        private async Task UpdatePOIsOld()
        {
            if (EnhancedMap.POIs != null)
            {
                MarkerIdToPOIMapping.Clear();
                POIToBitmap.Clear();
                if (clusterManager != null)
                {
                    clusterManager.ClearItems();
                }

                EnhancedMap.POIs.ForEach(poi =>
                {
                    if (clusterManager != null && Math.Abs(poi.Latitude) > Double.Epsilon && Math.Abs(poi.Longitude) > Double.Epsilon)
                    {
                        Device.BeginInvokeOnMainThread( async () =>
                         {
                             Bitmap bitmap = null;
                             bitmap = await AndroidImageTools.GetBitmapFromUrl(poi.IconUrl, 100, 100);
                             POIToBitmap[poi] = bitmap;

                             // For a single POI, the info window opens only after its icon has
                             // been stored, so GetInfoContents can show it.
                             if (EnhancedMap.POIs.Count() == 1)
                             {
                                 Marker marker = clusterManager.MarkerCollection.Markers.FirstOrDefault(m => m.Title == poi.Name);
                                 if (marker != null)
                                 {
                                     marker.ShowInfoWindow();
                                 }

                             }
                         });

                        var clusterItem = new ClusterItem(poi.Latitude, poi.Longitude, poi.Name) { IconUrl = poi.IconUrl, poi = poi };                      
                        clusterManager.AddItem(clusterItem);
                    }
                });

                clusterManager.Cluster();
                EnhancedMap.EnableAutoZoom(true);
                ZoomToCenter();
            }

        }


        /// <summary>
        /// Removes the previous polylines and draws one per route with that route's hex Color and
        /// Width. The removal and each draw are posted to the main thread in that order, so old
        /// lines go before new ones appear. The mapping and icons are cleared only when routes are
        /// present.
        /// </summary>
        private void UpdateRoutes()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                routePolylines.ForEach(p => p.Remove());
                routePolylines.Clear();
            });

            if (EnhancedMap.Routes != null && EnhancedMap.Routes.Count > 0)
            {
                MarkerIdToPOIMapping.Clear();
                POIToBitmap.Clear();
                // Routes are ordered by the numeric Id of their first point, and routes without
                // points come last. This throws if that Id is not a valid Int64.
                sortedRoutes = EnhancedMap.Routes.OrderBy(r => r.Points.Count > 0 ? Int64.Parse(r.Points[0].Id) : long.MaxValue).ToList();
                
                EnhancedMap.Routes.ForEach(route =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var polylineOptions = new PolylineOptions();
                        var hexColor = Color.FromHex(route.Color);
                        polylineOptions.InvokeColor(hexColor.ToAndroid());
                        polylineOptions.InvokeWidth(route.Width);
                        route.Points.ForEach(point =>
                        {
                            polylineOptions.Add(new LatLng(point.Latitude, point.Longitude));
                        });

                        // A polyline is tracked only when the native map exists; otherwise there
                        // is nothing to remove later.
                        if (NativeMap != null)
                        {
                            routePolylines.Add(NativeMap.AddPolyline(polylineOptions));
                        }
                    });
                   
                });

                // ZoomToCenter frames the routes only when there are two or more POIs.
                ZoomToCenter();

            }



        }

        /// <summary>
        /// Creates the cluster manager once, passes it to a cluster renderer that holds a
        /// back-reference to this renderer and the pin settings, and hands it marker clicks, camera
        /// idle and info-window clicks. Snapshot wiring and the event handlers follow.
        /// </summary>
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            if (clusterManager == null)
            {
                clusterManager = new Com.Google.Maps.Android.Clustering.ClusterManager(Context, NativeMap);
                clusterRenderer = new ExtendedClusterRenderer(Context, NativeMap, clusterManager, EnhancedMap.PinStyle);
                clusterManager.Renderer = clusterRenderer;
                clusterRenderer.enhancedMapRenderer = this;
                clusterRenderer.DeviceImgAsPin = EnhancedMap.DeviceImgAsPin;
                clusterManager.SetAnimation(true);
                NativeMap.SetOnMarkerClickListener(clusterManager);
                NativeMap.SetOnCameraIdleListener(clusterManager);
                NativeMap.SetOnInfoWindowClickListener(clusterManager.MarkerManager);
                clusterManager.ClearItems();
            }
            
            // Takes one snapshot immediately. Another is saved when the map reports it has
            // finished loading, and again after each camera idle re-arms the callback.
            if(EnhancedMap.ShouldTakeSnapshots)
            {
                mapLoadedCallback.saveSnapshot = SetSnapshotCallback;
                snapshotContainer.snapshotStorageKey = EnhancedMap.SnapshotStorageKey;
                NativeMap.Snapshot(snapshotContainer);
                NativeMap.SetOnMapLoadedCallback(mapLoadedCallback);

                NativeMap.CameraIdle += NativeMap_CameraIdle;
            }
 
            // Unsubscribing first keeps a repeated OnMapReady from attaching MarkerClicked twice.
            NativeMap.MarkerClick -= MarkerClicked;
            NativeMap.MarkerClick += MarkerClicked;
            NativeMap.MapClick += OnGoogleMapClick;

            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.InfoWindowClick -= NativeMap_InfoWindowClick;
            NativeMap.InfoWindowClick += NativeMap_InfoWindowClick;

        }

        /// <summary>
        /// Passes the idle event on to the cluster manager so clusters recompute, then registers
        /// the map-loaded callback again so the next completed render saves another snapshot.
        /// </summary>
        private void NativeMap_CameraIdle(object sender, EventArgs e)
        {
            clusterManager?.OnCameraIdle();
            NativeMap.SetOnMapLoadedCallback(mapLoadedCallback);
        }

        public void SetSnapshotCallback()
        {
            NativeMap.Snapshot(snapshotContainer);
        }


        /// <summary>
        /// Chooses the action from PinButtonClickBehaviour: it either raises OnClickPopUp for the
        /// mapped POI or opens a Google Maps query at its coordinates.
        /// </summary>
        void NativeMap_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            if (EnhancedMap.PinButtonClickBehaviour == PinButtonClickBehaviour.OpenEnhancedPOIAction)
            {
                if (MarkerIdToPOIMapping.ContainsKey(e.Marker.Id))
                {
                    var poi = MarkerIdToPOIMapping[e.Marker.Id];
                    EnhancedMap.OnClickPopUp(poi);
                }
            }
            else if (EnhancedMap.PinButtonClickBehaviour == PinButtonClickBehaviour.OpenGoogleMaps)
            {
                // A marker that has no mapped POI opens nothing.
                MapPOI poi;
                if (!MarkerIdToPOIMapping.TryGetValue(e.Marker.Id, out poi))
                {
                    return;
                }
                // Invariant culture keeps "." as the decimal separator, so the comma splits
                // latitude from longitude, for example q=1.5,-2.25.
                var uri = String.Format("http://maps.google.com/maps?q={0}", poi.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + poi.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Device.OpenUri(new Uri(uri));
            }

        }

        /// <summary>
        /// Lets the cluster manager see the click first, then picks the follow-up by pin style.
        /// </summary>
        private async void MarkerClicked(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            clusterManager?.OnMarkerClick(e.Marker);
            if (EnhancedMap.PinStyle.Type == PinType.PinWithLabel)
            {
                PreparePinOldStyle(sender,e);
            }
            else
            {
                PreparePinNewStyle(sender,e);
            }

        }

        /// <summary>
        /// Awaits the element's marker callback for a mapped marker; otherwise it zooms to the
        /// marker at level 12. When routes are shown nothing more happens. Otherwise CustomPin
        /// opens the element popup and other styles show the native info window.
        /// </summary>
        private async void PreparePinNewStyle(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            if (MarkerIdToPOIMapping.ContainsKey(e.Marker.Id))
            {
                await EnhancedMap.OnMarkerClickedFunc(MarkerIdToPOIMapping[e.Marker.Id]);
            }
            else
            {
                NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(e.Marker.Position.Latitude, e.Marker.Position.Longitude), 12));
            }

            if (EnhancedMap.Routes != null && EnhancedMap.Routes.Count > 0)
            {
                return;
            }

            if (EnhancedMap.PinStyle.Type == PinType.CustomPin)
            {
                MapPOI poi;
                if (MarkerIdToPOIMapping.TryGetValue(e.Marker.Id, out poi))
                {
                    EnhancedMap.OnClickPopUp(poi);
                }
            }
            else
            {
                e.Marker.ShowInfoWindow();
            }

        }

        /// <summary>
        /// Starts like the new style, but the follow-up is reversed: without routes the element
        /// popup opens for a mapped marker, and with routes the native info window shows.
        /// </summary>
        private async void PreparePinOldStyle(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            if (MarkerIdToPOIMapping.ContainsKey(e.Marker.Id))
            {
                await EnhancedMap.OnMarkerClickedFunc(MarkerIdToPOIMapping[e.Marker.Id]);

            }
            else
            {
                NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(e.Marker.Position.Latitude, e.Marker.Position.Longitude), 12));
            }

            // For a single POI, Handled = false hands the click back to the map's default marker
            // behaviour.
            if (EnhancedMap.POIs.Count() == 1)
            {
                e.Handled = false;
            }

            if (EnhancedMap.Routes == null || EnhancedMap.Routes.Count == 0)
            {
                MapPOI poi;
                if (MarkerIdToPOIMapping.TryGetValue(e.Marker.Id, out poi))
                {
                    EnhancedMap.OnClickPopUp(poi);
                }
            }
            else
            {
                e.Marker.ShowInfoWindow();
            }
        }

        /// <summary>
        /// A tap on the map background turns the element's auto zoom back on.
        /// </summary>
        private void OnGoogleMapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            EnhancedMap.EnableAutoZoom(true);
        }

     
        #endregion

        #region Events

        /// <summary>
        /// Returns early until the map is ready, since every update below draws on NativeMap.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (NativeMap == null)
            {
                return;
            }

            if (e.PropertyName == "POIs" || e.PropertyName == "Routes")
            {
                if (e.PropertyName == "POIs")
                {
                    UpdatePOIs();
                }

                if (e.PropertyName == "Routes")
                {
                    UpdateRoutes();
                }

        
            }
        }


        #endregion



        #region GoogleMap.IInfoWindowAdapter

        /// <summary>
        /// Inflates the MarkerPopup layout with the icon, the trimmed name and the trimmed details
        /// of the mapped POI. Unmapped markers return null, which leaves the default contents.
        /// </summary>
        public Android.Views.View GetInfoContents(Android.Gms.Maps.Model.Marker marker)
        {

            if (MarkerIdToPOIMapping.ContainsKey(marker.Id) == false)
            {
                return null;
            }

            var inflater = Android.App.Application.Context.GetSystemService("layout_inflater") as LayoutInflater;

            if (inflater != null)
            {
                Android.Views.View view;

                view = inflater.Inflate(Resource.Layout.MarkerPopup, null);

                ImageView iconImage = view.FindViewById<ImageView>(Resource.Id.iconImage);
                if (iconImage != null)
                {
                    if (POIToBitmap.ContainsKey(MarkerIdToPOIMapping[marker.Id]) && POIToBitmap[MarkerIdToPOIMapping[marker.Id]] != null)
                    {
                        iconImage.SetImageBitmap(POIToBitmap[MarkerIdToPOIMapping[marker.Id]]);
                    }
                    else if (POIToBitmap.Count == 1)
                    {
                        iconImage.SetImageBitmap(POIToBitmap.First().Value);
                    }
                    else
                    {
                        iconImage.Visibility = ViewStates.Gone;
                    }
                }

                TextView titleText = view.FindViewById<TextView>(Resource.Id.titleText);
                if (titleText != null && !string.IsNullOrEmpty(MarkerIdToPOIMapping[marker.Id].Name))
                {
                    titleText.Text = MarkerIdToPOIMapping[marker.Id].Name.Trim();
                }
                else
                {
                    titleText.Visibility = ViewStates.Gone;
                }

                TextView detailText = view.FindViewById<TextView>(Resource.Id.detailText);
                if (detailText != null && !string.IsNullOrEmpty(MarkerIdToPOIMapping[marker.Id].Details))
                {
                    detailText.Text = MarkerIdToPOIMapping[marker.Id].Details.Trim();
                }
                else
                {
                    detailText.Visibility = ViewStates.Gone;
                }

                return view;
            }

            return null;
        }

        public Android.Views.View GetInfoWindow(Android.Gms.Maps.Model.Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Acts only when no routes are shown. This class does not pass itself as the info-window
        /// listener; it uses the MarkerManager and the InfoWindowClick event.
        /// </summary>
        public void OnInfoWindowClick(Android.Gms.Maps.Model.Marker marker)
        {
            if (EnhancedMap.Routes == null || EnhancedMap.Routes.Count == 0)
            {
                MapPOI poi = MarkerIdToPOIMapping[marker.Id];
                EnhancedMap.OnClickPopUp(poi);
            }
        }

        #endregion

        /// <summary>
        /// Asks the parent views not to intercept touches, so drags pan the map instead of
        /// scrolling an enclosing container.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }

    /// <summary>
    /// Stores each snapshot bitmap through the resolved IKeyValueStoreService under
    /// snapshotStorageKey.
    /// </summary>
    public class SnapshotContainer : Java.Lang.Object, GoogleMap.ISnapshotReadyCallback
    {
        public string snapshotStorageKey;
        public void OnSnapshotReady(Bitmap snapshot)
        {
            Resolver.Resolve<IKeyValueStoreService>().SaveObject(snapshotStorageKey, snapshot);
        }
    }

    /// <summary>
    /// Bridges the Java map-loaded callback to the managed saveSnapshot action.
    /// </summary>
    public class MapLoadedCallback : Java.Lang.Object, GoogleMap.IOnMapLoadedCallback
    {
        public Action saveSnapshot;
        public void OnMapLoaded()
        {
            saveSnapshot();
        }
    }

   

}
