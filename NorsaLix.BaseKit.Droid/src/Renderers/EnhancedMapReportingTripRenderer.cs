/*
 * Android renderer for the enhanced trip-reporting map. When the Forms element's Routes or POIs
 * property changes, it draws route polylines or POI markers on the Google map and fits the camera
 * to all route points. Property changes are ignored until NativeMap exists. Native map calls are
 * queued onto the main thread, while the route list itself is read on the calling thread. When the
 * element asks for snapshots, a snapshot container is filled at map-ready time, and a map-loaded
 * callback, re-registered on each camera idle, can request another snapshot.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;

using Com.Google.Maps.Android.UI;

using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using static Xamarin.Forms.Maps.Map;

using View = Android.Views.View;

[assembly: ExportRenderer(typeof(NorsaLix.BaseKit.Views.EnhancedMapReportingTrip), typeof(NorsaLix.BaseKit.Droid.Renderers.EnhancedMapReportingTripRenderer))]
namespace NorsaLix.BaseKit.Droid.Renderers {
	public class EnhancedMapReportingTripRenderer : MapRenderer{
		public NorsaLix.BaseKit.Views.EnhancedMapReportingTrip EnhancedMap { get; set; }
		IconGenerator iconGenerator;
		public SnapshotContainer snapshotContainer = new SnapshotContainer();
		public MapLoadedCallback mapLoadedCallback = new MapLoadedCallback();
		private List<Polyline> routePolylines = new List<Polyline>();

		public EnhancedMapReportingTripRenderer(Context context) : base(context){
			iconGenerator = new IconGenerator(context);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e) {
			base.OnElementChanged(e);

			Element.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);

			if (e.OldElement == null) {
				// The element is captured as EnhancedMap only on first attach, when there is no
				// old element, and every later update reads it from here.
				EnhancedMap = e.NewElement as NorsaLix.BaseKit.Views.EnhancedMapReportingTrip;
			}
		}

		protected override void OnMapReady(GoogleMap map) {
			base.OnMapReady(map);

			GoogleMapOptions MapOptions = new GoogleMapOptions()
				.InvokeMapType(GoogleMap.MapTypeNormal)
				.InvokeZoomControlsEnabled(true)
				.InvokeMapToolbarEnabled(true)
				.InvokeZoomGesturesEnabled(true)
				.InvokeRotateGesturesEnabled(true)
				.InvokeCompassEnabled(true);

			// Setup snapshot
			if (EnhancedMap.ShouldTakeSnapshots) {
				// Hands SetSnapshotCallback to the loaded callback and the storage key to the
				// container before the first snapshot is requested.
				mapLoadedCallback.saveSnapshot = new System.Action(SetSnapshotCallback);
				snapshotContainer.snapshotStorageKey = EnhancedMap.SnapshotStorageKey;
				this.NativeMap.Snapshot(snapshotContainer);
				this.NativeMap.SetOnMapLoadedCallback(mapLoadedCallback);
				this.NativeMap.CameraIdle += NativeMap_CameraIdle;
			}
		}

		void OnPropertyChanged(object sender, PropertyChangedEventArgs e){
			if (this.NativeMap == null){
				return;
			}

			if (e.PropertyName == "Routes"){
				this.UpdateRoutes();
			} else if (e.PropertyName == "POIs"){
				this.UpdatePOIs();
			}
		}

		void UpdateRoutes() {
			// Removal of old lines is queued before any new lines are queued, so the main thread
			// clears the previous set first and newly added lines are not removed.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
				routePolylines.ForEach(p => p.Remove());
				routePolylines.Clear();
			});

			if (EnhancedMap.Routes != null && EnhancedMap.Routes.Count > 0) {

				EnhancedMap.Routes.ForEach((route) => {
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
						var polylineOptions = new PolylineOptions();
						// route.Color is a hex string parsed by Forms, for example "#FF0000" for
						// red.
						var mapcolor = Xamarin.Forms.Color.FromHex(route.Color);
						polylineOptions.InvokeColor(mapcolor.ToAndroid().ToArgb());
						polylineOptions.InvokeWidth(route.Width);

						route.Points.ForEach(( point ) => {
							polylineOptions.Add(new LatLng(point.Latitude, point.Longitude));
						});

						if (this.NativeMap != null) {
							routePolylines.Add(this.NativeMap.AddPolyline(polylineOptions));
						}
					});
				});

				// Runs right after queuing, so the camera is fitted from the route data rather
				// than from lines already drawn.
				this.ZoomToCenter();
			}
		}

		void UpdatePOIs(){
			iconGenerator.SetStyle(IconGenerator.StyleBlue);

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
				foreach (string POIKey in EnhancedMap.POIs.Keys) {

					var poiPin = EnhancedMap.POIs[POIKey];

					var position = new LatLng(poiPin.Latitude, poiPin.Longitude);
					MarkerOptions markerOptions = new MarkerOptions();
					markerOptions.SetPosition(position);
					markerOptions.SetTitle(poiPin.Title);

					// Each marker's icon is a bubble bitmap showing the POI title, in the blue
					// style set above.
					var icon = iconGenerator.MakeIcon(markerOptions.Title);
					markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(icon));

					if (this.NativeMap != null) {
						this.NativeMap.AddMarker(markerOptions);
					}
				}
			});
		}

		void ZoomToCenter(){
			var latlanglist = new List<LatLng>();
			var builder = new LatLngBounds.Builder();

			if (EnhancedMap.Routes != null) {
				EnhancedMap.Routes.ForEach((route) => {
					route.Points.ForEach((poi) => {
						latlanglist.Add(new LatLng(poi.Latitude, poi.Longitude));
					});
				});

				animateCameraZooming(latlanglist, builder);
			}
		}

		private void animateCameraZooming(List<LatLng> latlanglist, LatLngBounds.Builder builder){
			foreach(LatLng latlang in latlanglist){
				builder.Include(latlang);
			}
			// LatLngBounds.Builder cannot build from zero points, so an empty route set leaves the
			// camera where it is.
			if (latlanglist.Count == 0) {
				return;
			}
			var bounds = builder.Build();
			var zoomPaddingPixels = 200;
			var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, zoomPaddingPixels);
			this.NativeMap.AnimateCamera(cameraUpdate);
		}

		public override bool DispatchTouchEvent(MotionEvent e) {
			// Stops parent views such as a scroll view from intercepting touches, so pans and
			// zooms stay with the map.
			base.Parent.RequestDisallowInterceptTouchEvent(true);
			return base.DispatchTouchEvent(e);
		}

		public void SetSnapshotCallback() {
			this.NativeMap.Snapshot(snapshotContainer);
		}

		private void NativeMap_CameraIdle(object sender, EventArgs e) {
			this.NativeMap.SetOnMapLoadedCallback(mapLoadedCallback);
		}
	}
}
