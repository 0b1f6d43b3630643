/*
 * Draws clustered reporting items as standard markers tinted to each item's color, and on a
 * cluster tap animates the camera to fit all of that cluster's items with 100 pixels of padding.
 * The constructor routes the map's camera-idle and marker-click events to the cluster manager and
 * registers this renderer as its cluster-click listener. ReportingClusterItem carries the
 * position, title and color that this renderer and EnhancedMapReportingRenderer read.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Widget;
using Com.Google.Maps.Android.Clustering;
using Com.Google.Maps.Android.Clustering.View;
using Com.Google.Maps.Android.UI;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Droid.Tools;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class ReportingClusterRenderer : DefaultClusterRenderer, ClusterManager.IOnClusterClickListener
    {
        IconGenerator iconGenerator;
        ImageView imageView;

        Context _context;
        GoogleMap _map;
        ClusterManager _clusterManager;

        public EnhancedMapRenderer enhancedMapRenderer { get; set; }

        public bool DeviceImgAsPin { get; set; }

        List<GeoCoordinate> pinsGeoCoordinates = new List<GeoCoordinate>();

        PinButtonClickBehaviour _pinBehaviour;

        public ReportingClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager) : base(context, map, clusterManager)
        {
            _context = context;
            iconGenerator = new IconGenerator(context);
            imageView = new ImageView(context);
            _map = map;

            map.SetOnCameraIdleListener(clusterManager);
            map.SetOnMarkerClickListener(clusterManager);

            clusterManager.SetOnClusterClickListener(this);
        }

        /// <summary>
        /// DefaultMarker takes only a hue, computed by GetHueFromRGB from PinColor's R, G and B, so
        /// the marker keeps the standard shape and none of the color's saturation or brightness.
        /// </summary>
        protected override void OnClusterItemRendered(Java.Lang.Object item, Marker marker)
        {
            ReportingClusterItem reportingClusterItem = (ReportingClusterItem)item;

            if (reportingClusterItem != null)
            {
                marker.SetIcon(BitmapDescriptorFactory.DefaultMarker((float)Convert.ToSingle(AndroidColorConverterTools.GetHueFromRGB(Convert.ToInt32(reportingClusterItem.PinColor.R), System.Convert.ToInt32(reportingClusterItem.PinColor.G), System.Convert.ToInt32(reportingClusterItem.PinColor.B)))));
            }
        }

        /// <summary>
        /// Returning true consumes the tap, so the default cluster handling does not also run.
        /// </summary>
        public bool OnClusterClick(ICluster p0)
        {
            // The bounds cover every item in the tapped cluster, so zooming spreads them apart.
            LatLngBounds.Builder builder = new LatLngBounds.Builder();
            foreach (Java.Lang.Object o in p0.Items)
            {
                ReportingClusterItem item = (ReportingClusterItem)o;
                builder.Include(item.Position);
            }

            LatLngBounds bounds = builder.Build();

            _map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 100));

            return true;
        }
    }

    /// <summary>
    /// Extends Java.Lang.Object so the Java cluster library can hold it. Title holds the POI id set
    /// by EnhancedMapReportingRenderer, and Position and PinColor are what the renderer reads.
    /// </summary>
    public class ReportingClusterItem : Java.Lang.Object, IClusterItem
    {
        public ReportingClusterItem()
        {

        }
        public ReportingClusterItem(string title, double lat, double lng, string iconUrl, Xamarin.Forms.Color pinColor)
        {
            Title = title;
            Position = new LatLng(lat, lng);
            PinColor = pinColor;
        }

        public LatLng Position { get; set; }

        public string Snippet { get; set; }

        public string Title { get; set; }

        public string IconUrl { get; set; }

        public Xamarin.Forms.Color PinColor { get; set; }
    }
}
