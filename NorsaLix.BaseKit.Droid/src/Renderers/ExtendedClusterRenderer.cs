/*
 * Renders map pins for clustered points of interest, choosing between a cluster and individual
 * markers and then styling each rendered marker. Every rendered item has its title set from the
 * item and is recorded in the map renderer's marker-id-to-POI table, which the start/finish checks
 * then read back. Custom pin style goes through UseOldrendering and every other style through
 * UseNewRendering. Start and finish markers get a text plate or a blue or red default pin,
 * depending on whether they match the ends of the sorted routes. Unless the device image is used
 * as the pin, each POI's icon is downloaded once and cached in the map renderer's POI-to-bitmap
 * table.
 */
using Com.Google.Maps.Android.Clustering;
using Com.Google.Maps.Android.Clustering.View;
using Com.Google.Maps.Android.UI;
using System;

using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Droid.Tools;

using Object = Java.Lang.Object;

namespace NorsaLix.BaseKit.Droid.Renderers
{
    public class ExtendedClusterRenderer : DefaultClusterRenderer
    {
        /// <summary>
        /// Must be assigned before the map renders, since clustering decisions and every marker
        /// update dereference it.
        /// </summary>
        public EnhancedMapRenderer enhancedMapRenderer { get; set; }
        /// <summary>
        /// When true, no icon bitmaps are downloaded or cached.
        /// </summary>
        public bool DeviceImgAsPin { get; set; }
                
        /// <summary>
        /// One generator is shared by all plate markers, and its style is reset on each use.
        /// </summary>
        IconGenerator iconGenerator;
        ImageView imageView;

        Context _context;

        NorsaLix.BaseKit.Elements.PinStyle _style; 

        public ExtendedClusterRenderer(Context context, Android.Gms.Maps.GoogleMap map, ClusterManager clusterManager, NorsaLix.BaseKit.Elements.PinStyle style) : base(context, map, clusterManager)
        {
            _context = context;
            
            iconGenerator = new IconGenerator(context);
            imageView = new ImageView(context);

            _style = style;
        }

        /// <summary>
        /// Lets the map renderer restyle an existing marker through the same style dispatch as a
        /// normal render.
        /// </summary>
        public void TriggerMarkerRendering(Object item, Marker marker)
        {
            OnClusterItemRendered(item, marker);
        }

        /// <summary>
        /// The cluster's size is ignored, so the map renderer's flag alone decides whether any
        /// group becomes a cluster icon or stays as separate pins.
        /// </summary>
        protected override bool ShouldRenderAsCluster(ICluster cluster)
        {
            return enhancedMapRenderer.ClusterMapMarkers;
        }

        protected override void OnClusterItemRendered(Object item, Marker marker)
        {

            // Custom style takes the older path, so the Custom branch inside UseNewRendering is
            // not reached from here.
            if (_style.Type == NorsaLix.BaseKit.Elements.PinType.Custom)
            {
                UseOldrendering(item, marker);
                return;
            }

            // The async method runs without being awaited, so this override returns before any
            // icon download finishes.
            UseNewRendering(item,marker);

            return;

        }

        async void UseNewRendering(Object item, Marker marker)
        {
            base.OnClusterItemRendered(item, marker);

            marker.Title = ((ClusterItem)item).m_sMoreCustomInformation;
            // The mapping must be written before CreateStartStopMarker, which reads it back by
            // marker id.
            enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id] = ((ClusterItem)item).poi;
            

            CreateStartStopMarker(marker);

            

            // Start and Finish markers were already styled above, so only ordinary markers are
            // handled here.
            if (marker.Title != "Finish" && marker.Title != "Start")
            {
                if (_style.Type == NorsaLix.BaseKit.Elements.PinType.Custom)
                {
                    if (enhancedMapRenderer.EnhancedMap.POIs.Count > 1)
                    {
                        SetPlateMarkers(marker);
                    }
                    else
                    {
                        marker.ShowInfoWindow(); 
                    }

                    
                }
                else if (_style.Type == NorsaLix.BaseKit.Elements.PinType.Plate)
                {
                    // A plate is a blue bubble whose text is the marker title.
                    SetPlateMarkers(marker);

                }
                else
                {
                    // With exactly one POI on the map, its info window opens at once, and with
                    // several none is opened.
                    if (enhancedMapRenderer.EnhancedMap.POIs.Count == 1)
                    {
                        marker.ShowInfoWindow();
                    }
                }
            }

            if (!DeviceImgAsPin && !enhancedMapRenderer.POIToBitmap.ContainsKey(((ClusterItem)item).poi))
            {
                // The null placeholder goes in before the await, so a second render of the same
                // POI during the download sees the key and does not fetch again.
                enhancedMapRenderer.POIToBitmap[((ClusterItem)item).poi] = null;
                var bitmap = await AndroidImageTools.GetBitmapFromUrl(((ClusterItem)item).poi.IconUrl, 100, 100);
                enhancedMapRenderer.POIToBitmap[((ClusterItem)item).poi] = bitmap;
            }
        }

        async void UseOldrendering(Object item, Marker marker)
        {
            base.OnClusterItemRendered(item, marker);

            marker.Title = ((ClusterItem)item).m_sMoreCustomInformation;
            enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id] = ((ClusterItem)item).poi;

            // Same start/finish logic as CreateStartStopMarker, but a lone ordinary POI keeps its
            // default pin here instead of opening its info window.
            if (marker.Title == "Start")
            {
                var firstRoute = enhancedMapRenderer.sortedRoutes[0];

                if (((MapPoint)enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id]).Id == firstRoute.Points[0].Id)
                {
                    SetPlateMarkers(marker);
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(AndroidColorConverterTools.ConvertMarkerColorToAndroidColor("Blue")));
                }
            }
            else if (marker.Title == "Finish")
            {
                var lastroute = enhancedMapRenderer.sortedRoutes[enhancedMapRenderer.sortedRoutes.Count - 1];

                if (((MapPoint)enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id]).Id == lastroute.Points[lastroute.Points.Count - 1].Id)
                {
                    SetPlateMarkers(marker);
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(AndroidColorConverterTools.ConvertMarkerColorToAndroidColor("Red")));
                }
            }
            else
            {
                if (enhancedMapRenderer.EnhancedMap.POIs.Count > 1)
                {
                    SetPlateMarkers(marker); 
                }
                                
            }

            // Here the cache key is written only after the download completes.
            if (!DeviceImgAsPin && !enhancedMapRenderer.POIToBitmap.ContainsKey(((ClusterItem)item).poi))
            {
                enhancedMapRenderer.POIToBitmap[((ClusterItem)item).poi] = await AndroidImageTools.GetBitmapFromUrl(((ClusterItem)item).poi.IconUrl, 100, 100);
            }
        }

        /// <summary>
        /// A Start marker that matches the first point of the first sorted route gets a plate and
        /// any other Start gets a blue pin; Finish is checked against the last point of the last
        /// route and falls back to red. For example, a Start POI whose Id equals
        /// sortedRoutes[0].Points[0].Id shows a "Start" plate. This needs at least one sorted route
        /// with points, and the mapped POI must be a MapPoint or the cast throws.
        /// </summary>
        void CreateStartStopMarker(Marker marker)
        {
            if (marker.Title == "Start")
            {
                var firstRoute = enhancedMapRenderer.sortedRoutes[0];

                if (((MapPoint)enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id]).Id == firstRoute.Points[0].Id)
                {
                    SetPlateMarkers(marker);
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(AndroidColorConverterTools.ConvertMarkerColorToAndroidColor("Blue")));
                }
            }
            else if (marker.Title == "Finish")
            {
                var lastroute = enhancedMapRenderer.sortedRoutes[enhancedMapRenderer.sortedRoutes.Count - 1];

                if (((MapPoint)enhancedMapRenderer.MarkerIdToPOIMapping[marker.Id]).Id == lastroute.Points[lastroute.Points.Count - 1].Id)
                {
                    SetPlateMarkers(marker);
                }
                else
                {
                    marker.SetIcon(BitmapDescriptorFactory.DefaultMarker(AndroidColorConverterTools.ConvertMarkerColorToAndroidColor("Red")));
                }
            }
        }

        /// <summary>
        /// The style is set on every call because the generator instance is shared.
        /// </summary>
        void SetPlateMarkers(Marker marker)
        {
            iconGenerator.SetStyle(IconGenerator.StyleBlue);
            var icon = iconGenerator.MakeIcon(marker.Title);
            marker.SetIcon(BitmapDescriptorFactory.FromBitmap(icon));
        }
    }
}
