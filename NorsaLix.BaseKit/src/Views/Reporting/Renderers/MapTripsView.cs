/*
 * Shows the trips selected in a reporting configuration as routes on a map. When the view appears,
 * or its configuration changes, it builds one green route per selected trip and downloads the
 * trips' points page by page from the reporting service. Once every trip has points, it draws the
 * routes with start and finish markers and moves the map to a region that covers all of them. The
 * Trips list is the shared state between these steps: SetMapSelectedTrips creates it,
 * GetPointsForTrips fills in the points, and the marker and zoom steps read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Services.Impl.Responses.Reporting;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;
using XLabs.Ioc;
using MapPoint = NorsaLix.BaseKit.DTOs.MapPoint;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{
    public class MapTripsView : BaseView, IViewLifecycle, IReportingRenderer
    {
        /// <summary>
        /// Client used for the paged trip-points POST requests.
        /// </summary>
        private readonly ITMatixClient NorsaLixClient;
        /// <summary>
        /// One entry per selected trip, replaced each time SetMapSelectedTrips runs and later
        /// assigned as the map's routes.
        /// </summary>
        protected List<TripRendererDTO> Trips = new List<TripRendererDTO>();
        protected ReportingComponentsMessenger ReportingMessenger;
        private ReportingDTOObjectBuilder ReportingDTOObjectBuilder;
        private TripsReportingConfiguration TripsReportingConfiguration;
        private IGeolocator Geolocator { get; set; }

        private EnhancedMapReportingTrip Map { get; set; }

        /// <summary>
        /// Gives the selector id, which is the key used with the messenger and for snapshots, and
        /// this renderer's id. It also holds the column names used to parse point rows.
        /// </summary>
        protected MapTripsContainer Container { get; set; }

        public MapTripsView(MapTripsContainer container)
        {
            Container = container;
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            Geolocator = Resolver.Resolve<IGeolocator>();
            // CreateUI is virtual and runs here, before ReportingMessenger and
            // ReportingDTOObjectBuilder are resolved. An override therefore must not use either of
            // them.
            CreateUI(Container);

            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();
            ReportingDTOObjectBuilder = Resolver.Resolve<ReportingDTOObjectBuilder>();
        }

        public virtual void CreateUI(MapTripsContainer container)
        {
            Map = CreateMap();
            // Snapshots are stored under the selector container id, so every renderer sharing that
            // selector shares one key.
            Map.SnapshotStorageKey = container.SelectorContainerId;
            Map.ShouldTakeSnapshots = container.ShouldTakeSnapshots;
            Content = Map;
        }

        /// <summary>
        /// Assigns the Map property as well as returning it, so CreateUI's own assignment sets the
        /// same instance again.
        /// </summary>
        public EnhancedMapReportingTrip CreateMap()
        {
            Map = new EnhancedMapReportingTrip
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                PinStyle = new PinStyle
                {
                    BackgroundColor = DefaultColors.PinBackgroundDefault,
                    FontFamily = Font.Default.ToString(),
                    FontSize = DefaultFonts.Size,
                    ContextColor = DefaultColors.PinText,
                    Type = PinType.Flat
                }
            };
            return Map;
        }

        #region IViewLifecycle

        public void OnAppearing()
        {
            // Binding comes before reading the config, so this renderer is registered to receive
            // OnConfigChanged for the same selector id.
            ReportingMessenger.BindRenderer(Container.SelectorContainerId, this);
            // The cast yields null for any other configuration type, and SetMapSelectedTrips then
            // does nothing.
            TripsReportingConfiguration = ReportingMessenger.GetConfig(Container.SelectorContainerId) as TripsReportingConfiguration;
            SetMapSelectedTrips();
        }

        public void OnDisappearing()
        {
            // Unbinds by this renderer's own id (RendererId), while OnAppearing bound it by
            // passing the view itself.
            ReportingMessenger.UnbindRenderer(Container.SelectorContainerId, Container.Id);
        }

        #endregion

        #region IReportingRenderer

        public void OnConfigChanged(BaseReportingConfiguration config)
        {
            TripsReportingConfiguration = config as TripsReportingConfiguration;
            SetMapSelectedTrips();
        }

        public string RendererId => Container.Id;

        #endregion
        /// <summary>
        /// The method is async void, so the caller does not wait for it, and exceptions from the
        /// requests are not returned to the caller.
        /// </summary>
        private async void SetMapSelectedTrips()
        {
            if (TripsReportingConfiguration != null)
            {
                // Each trip starts with an empty point list, so a trip that gets no points from
                // the service stops the draw through the check below.
                Trips = TripsReportingConfiguration.SelectedTrips.Select(selectedTrip => new TripRendererDTO
                {
                    TripId = selectedTrip.TripId,
                    Points = new List<MapPoint>(),
                    Color = Color.Green.ToHex(),
                    Width = 10
                }).ToList();

                await GetPointsForTrips();

                // Every selected trip must have at least one point before anything is drawn. This
                // runs inside an async void method, so it returns without drawing instead of
                // throwing.
                if (Trips.Any(r => r.Points == null || r.Points.Count == 0)) return;

                Map.Routes = Trips;
                // A new dictionary is created for each draw, so markers from an earlier
                // configuration are dropped before new ones are added.
                Map.POIs = new Dictionary<string, MapReportingPOI>();
                AddRouteStartAndFinishMarkers();
                await AutoZoom(Trips);
            }
        }

        private async Task GetPointsForTrips()
        {
            if (Trips.Any())
            {
                // The payload carries every trip id at once, so all trips' points come back mixed
                // in one paged result set.
                var pointsRequestObject = Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildTripPointsRequestPayload(Trips.Select(x => x.TripId).ToList(), Container);
                var json = JsonConvert.SerializeObject(pointsRequestObject);

                // The datasource placeholder in the configured URL is replaced with the
                // configuration's DatasourceUUID.
                var pointsUrl = DefaultSettings.TripPointsReportingUrl.Replace(DefaultSettings.DefaultPlaceholderDatasourceUid, TripsReportingConfiguration.DatasourceUUID);
                var allTripPoints = new List<TripPointDTO>();
                var pointsResponse = await NorsaLixClient.PerformReportingRequestPost<TripsResponse>(pointsUrl, pointsRequestObject);
                // Fetches pages until the collected count reaches TotalResultCount or a page comes
                // back empty. For example, with a total of 12000 and pages of 5000, the loop
                // fetches pages 2 and 3, collects 12000 rows, and exits. If the first response has
                // no rows, the loop exits at once.
                do
                {
                    if (pointsResponse.Data.ResultItemValueList != null && pointsResponse.Data.ResultItemValueList.Any())
                    {
                        var pointsList = pointsResponse.Data.ResultItemValueList.Select(
                            t => ReportingDTOObjectBuilder.BuildTripPointDTOFromDictionary(
                                                    Container.MapTripsColumnNames,
                                                    t.ResultItemValueList,
                                                    pointsResponse.Data.ResultItemTypes.ResultItemTypeList));
                        allTripPoints.AddRange(pointsList);
                        // When the server reports it hit the maximum, the request's MaxCount grows
                        // by 5000 for the following page request.
                        if (pointsResponse.ResultCountInfo.WasMoreResultsThanMax)
                        {
                            pointsRequestObject.MaxResultCount.MaxCount += 5000;
                        }
                        // The next page is requested only while fewer rows have been collected
                        // than the server's total.
                        if (pointsResponse.ResultCountInfo.TotalResultCount > allTripPoints.Count)
                        {
                            pointsRequestObject.PagingRequestParams.Page++;
                            pointsResponse =
                            await NorsaLixClient.PerformReportingRequestPost<TripsResponse>(pointsUrl, pointsRequestObject);
                        }
                    }
                } while (pointsResponse.ResultCountInfo.TotalResultCount > allTripPoints.Count
                         && pointsResponse.Data.ResultItemValueList != null
                         && pointsResponse.Data.ResultItemValueList.Any());

                if (allTripPoints.Any())
                {
                    // Rows are grouped by TripId. Groups whose id matches no selected trip are
                    // ignored.
                    foreach (var tripPoints in allTripPoints.GroupBy(x => x.TripId).ToList())
                    {
                        if (tripPoints.Any() && Trips.Any(x => x.TripId == tripPoints.Key))
                        {
                            var selectedTrip = Trips.FirstOrDefault(x => x.TripId == tripPoints.Key);
                            // Points keep the order in which the rows arrived. Each Id is the trip
                            // id followed by the point's index in its group, for example "T1"
                            // gives "T10", "T11", and so on, and these Ids become marker keys.
                            selectedTrip.Points = tripPoints.Select(x =>
                                    new MapPoint
                                    {
                                        Id = (selectedTrip.TripId + tripPoints.ToList().IndexOf(x)),
                                        Latitude = x.Latitude,
                                        Longitude = x.Longitude
                                    })
                                .ToList();
                        }
                    }
                }
            }
        }

    
        /// <summary>
        /// A trip with one point gets a single untitled marker keyed by its TripId. A longer trip
        /// gets "Start" and "Finish" markers keyed by its first and last point Ids, and a trip with
        /// no points gets none. Dictionary.Add throws on a key that is already present.
        /// </summary>
        private void AddRouteStartAndFinishMarkers()
        {
            if (Trips != null)
            {
                foreach (var list in Trips)
                {
                    if (list.Points != null)
                    {
                        if (list.Points.Count == 1)
                        {
                            var poi = MapReportingPOI.FromMapPoint(list.Points.First());
                            Map.POIs.Add(list.TripId, poi);
                        }
                        else if (list.Points.Count > 1)
                        {
                            var poiFirst = MapReportingPOI.FromMapPoint(list.Points.First());
                            poiFirst.Title = "Start";
                            Map.POIs.Add(list.Points.First().Id, poiFirst);
                            var poiLast = MapReportingPOI.FromMapPoint(list.Points.Last());
                            poiLast.Title = "Finish";
                            Map.POIs.Add(list.Points.Last().Id, poiLast);
                        }
                    }

                    // Runs once for each trip, after that trip's markers are added.
                    Map.POIsChanged();
                }
            }
        }

        private async Task AutoZoom(List<TripRendererDTO> routes)
        {
            // If geolocation is enabled, the method waits for one position fix with a timeout. Any
            // exception is swallowed, and listening is stopped only if this method started it. The
            // framing below does not use the fix.
            if (Geolocator.IsGeolocationEnabled)
            {
                var deactivateGeolocatorAfterUsage = false;

                if (!Geolocator.IsListening)
                {
                    deactivateGeolocatorAfterUsage = true;
                    Geolocator.StartListening(MapDefaults.ListenerMinTimeMillis,
                                              MapDefaults.ListenerMinDistanceMeters);
                }

                try
                {
                    await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (deactivateGeolocatorAfterUsage)
                    {
                        Geolocator.StopListening();
                    }
                }
            }

            List<Position> positions = new List<Position>();

            if (routes != null)
            {
                foreach (var route in routes)
                {
                    if (route.Points != null)
                    {
                        foreach (var point in route.Points)
                        {
                            positions.Add(point.ToPosition());
                        }
                    }
                }
            }

            // If there are no points, the map is not moved.
            if (positions.Count > 0)
            {
                var centerPos = GetCentralGeoCoordinate(positions);
                var zoomCenter = new Xamarin.Forms.Maps.Position(centerPos.Latitude, centerPos.Longitude);
                var maxDistance = 0.0;

                foreach (var position in positions)
                {
                    // The farthest point from the centre sets the size of the region.
                    var distance = position.DistanceFrom(centerPos);

                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                    }
                }

                double zoomSizeMeters;

                // All points at the centre, for example a trip with one point, would give a zero
                // radius, so a 5000 metre radius is used instead.
                if (maxDistance == 0)
                {
                    zoomSizeMeters = 5000;
                }
                else
                {
                    zoomSizeMeters = maxDistance * 2;
                }

                Map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(zoomCenter,
                                                                                Xamarin.Forms.Maps.Distance.FromMeters(
                                                                                    zoomSizeMeters)));
            }
        }

        /// <summary>
        /// Converts each latitude and longitude to a point on the unit sphere, averages the points,
        /// and converts the average back to degrees. For example, (0,0) and (0,90) average to
        /// x=0.5, y=0.5, z=0, which gives latitude 0 and longitude 45. An empty list divides by
        /// zero and yields NaN, but AutoZoom only calls this with at least one position.
        /// </summary>
        public static Position GetCentralGeoCoordinate(IList<Position> geoCoordinates)
        {
            // A single coordinate is returned unchanged, which skips the trigonometry.
            if (geoCoordinates.Count == 1)
            {
                return geoCoordinates.Single();
            }

            double x = 0;
            double y = 0;
            double z = 0;

            foreach (var geoCoordinate in geoCoordinates)
            {
                var latitude = geoCoordinate.Latitude * Math.PI / 180;
                var longitude = geoCoordinate.Longitude * Math.PI / 180;

                x += Math.Cos(latitude) * Math.Cos(longitude);
                y += Math.Cos(latitude) * Math.Sin(longitude);
                z += Math.Sin(latitude);
            }

            var total = geoCoordinates.Count;

            x = x / total;
            y = y / total;
            z = z / total;

            var centralLongitude = Math.Atan2(y, x);
            // The length of the averaged point's horizontal component is used so that atan2 gives
            // the latitude.
            var centralSquareRoot = Math.Sqrt((x * x) + (y * y));
            var centralLatitude = Math.Atan2(z, centralSquareRoot);

            return new Position
            {
                Latitude = centralLatitude * 180 / Math.PI,
                Longitude = centralLongitude * 180 / Math.PI
            };
        }
    }
}
