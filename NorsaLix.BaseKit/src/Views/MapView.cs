/*
 * Shows map data on a Xamarin.Forms map. The data comes either from a data URL, queried with the
 * filters chosen in the context menu, or from a generic-reporting configuration held by
 * GenericReportingConfigController. When the container names a reporting container, the
 * constructor binds the view to the controller, and LoadData and OnConfigChanged go through
 * Refresh, which fills the cached POI and route lists and passes them to OnExternalDataReloaded.
 * Otherwise LoadData posts a MapRequest, adds device addresses, feature values and marker colours
 * to the POIs, and calls OnDataReloaded. Both paths end in the same reload step: it zooms the map,
 * adds route start and finish markers and hands POIs and routes to the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Gestures;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Layouts;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views.Builders;
using NorsaLix.BaseKit.Views.GenericReporting;
using XLabs.Platform.Services.GeoLocation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XLabs.Ioc;
using Position = XLabs.Platform.Services.GeoLocation.Position;
using Size = NorsaLix.BaseKit.Elements.Size;
using PinType = NorsaLix.BaseKit.Elements.PinType;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Map view that also acts as a closeable view, a swipe target and a generic-reporting client.
    /// Its ClientId and MapId both return Container.Id.
    /// </summary>
    public class MapView : AbstractDataView<MapContainer, MapResponse, ClientDataGenericResponse>, ICloseable, Xamarin.Forms.IGestureRecognizer, INotifyPropertyChanged, IGenericReportingClient
    {
        /// <summary>
        /// Key under which MoveToUserPosition saves the last user position through
        /// IDataPersistenceService. CreateMap reads it back to choose where a new map starts.
        /// </summary>
        private const string pathLastUserPosition = "lastuserposition";

        private EnhancedMap Map { get; set; }
        private IGeolocator Geolocator { get; set; }
        /// <summary>
        /// True until the first reload. Only that first reload may center the map on the user.
        /// </summary>
        private bool IsFirstLoad { get; set; }
        private Func<string, Task> NavigationFunc { get; set; }
        private PopupLayout PopupLayout { get; set; }
        /// <summary>
        /// Whether each reload fits the map around the data. The map's EnableAutoZoom callback and
        /// the "__AutoZoomFilter__" entry in the query filters keep it in step with the context
        /// menu.
        /// </summary>
        private bool IsAutoZooming { get; set; }
        private LandaRialication LandaRialication { get; set; }
        private DeviceSelection DeviceSelection { get; set; }
        /// <summary>
        /// Newest position per device, built by Refresh. A position-only update replaces this list
        /// while leaving CachedPOIs and CachedRoutes as they were.
        /// </summary>
        private List<MapPOI> CachedLatestPOIs { get; set; } = new List<MapPOI>();
        /// <summary>
        /// Per-event POIs from the last full Refresh. Refresh clears this list, and
        /// PrepareMapArtefacts2 or PrepareMapArtefacts fill it again.
        /// </summary>
        private List<MapPOI> CachedPOIs { get; set; } = new List<MapPOI>();
        /// <summary>
        /// Routes from the last full Refresh: device tracks or the coordinates of selected routes.
        /// </summary>
        private List<MapRoute> CachedRoutes { get; set; } = new List<MapRoute>();
        public GenericReportingConfigView GenericReportingConfigView { get; set; }

        private Button MapOptionsButton { get; set; }
        private IMapOptionsService MapOptionsService { get; set; }
        protected GenericReportingConfigController Controller { get; set; }

        public MapView(MapContainer container, Func<string, Task> navigationFunc, LandaRialication landaRia, DeviceSelection deviceSelection) : base(container)
        {
            // Services come from the XLabs resolver, so they must be registered before a MapView
            // is built.
            MapOptionsService = Resolver.Resolve<IMapOptionsService>();
            Controller = Resolver.Resolve<GenericReportingConfigController>();

            NavigationFunc = navigationFunc;
            LandaRialication = landaRia;
            DeviceSelection = deviceSelection;
            Geolocator = Resolver.Resolve<IGeolocator>();
            IsFirstLoad = true;
            IsAutoZooming = true;
            // Map is assigned only in CreateMap, which OnCreateUIStructure calls, so the map must
            // already exist by this line.
            Map.LongPopUpClick += Map_LongPopUpClick;

            Map.CameraFocus = container.CameraFocus;
            // For a reporting container the view registers as a controller client and draws any
            // stored config at once as a full reload (false means not a position-only update). The
            // work is queued on the main thread because it updates the map.
            if (Container.GenericReportingContainerId != null)
            {
                Controller.BindClient(Container.GenericReportingContainerId, this);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var config = Controller.GetConfig(Container.GenericReportingContainerId);
                    if (config != null)
                        await Refresh(config, false);
                });
            }
        }

        /// <summary>
        /// Looks up one device by id among all device groups of the current LandaRialication. It
        /// returns the matching device from the first group that contains it, or null when no group
        /// does.
        /// </summary>
        private async Task<DeviceDto> FetchDevice(long deviceID)
        {
            var deviceList = (await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false))
                .ResultList.Where(x => x.Devices.Exists(y => y.Id == deviceID))
                .ToList();

            if (deviceList != null && deviceList.Count > 0)
            {
                return deviceList[0].Devices.First(x => x.Id == deviceID);
            }

            return null;
        }
        /// <summary>
        /// Long press on a pin popup: the POI id is read as a device id, saved as the selected
        /// device, and then the view navigates to Container.Link if one is set. Convert.ToInt64
        /// throws for a POI id that is not numeric.
        /// </summary>
        private async void Map_LongPopUpClick(object sender, EventArgs e)
        {
            var poiEvent = e as PoiEventArgs;
            ApplicationData appData = new ApplicationData();
            appData.Load();
            var deviceSelected = await FetchDevice(Convert.ToInt64(poiEvent.Poi.Id));

            if (deviceSelected != null)
            {
                appData.SelectDevice(LandaRialication.Id, deviceSelected);
                if (!string.IsNullOrEmpty(Container.Link))
                {
                    await NavigationFunc(Container.Link);
                }
            }
        }

        public string MapId
        {
            get
            {
                return Container.Id;
            }
        }

        /// <summary>
        /// Swiping up opens the reporting config view only while it is hidden, and swiping down
        /// closes it only while it is shown. Both go through the same toggle, so repeated swipes in
        /// one direction never flip it back.
        /// </summary>
        public void OnSwipeAction(SwipeGestureRecognizerDirection direction)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (direction == SwipeGestureRecognizerDirection.Up && !GenericReportingConfigView.IsVisible)
                {
                    OnMapOptionsButtonClicked(null, null);
                }
                else if (direction == SwipeGestureRecognizerDirection.Down && GenericReportingConfigView.IsVisible)
                {
                    OnMapOptionsButtonClicked(null, null);
                }
            });

        }

        /// <summary>
        /// The map is wrapped in a PopupLayout so that OnMarkerClicked can show detail popups over
        /// it.
        /// </summary>
        protected override View OnCreateUIStructure(MapContainer container)
        {
            PopupLayout = new PopupLayout()
            {
                Content = CreateMap(container)
            };
            return PopupLayout;
        }

        protected Xamarin.Forms.Maps.Map CreateMap(MapContainer container)
        {
            // Fills in a default pin style when the container has none. Later lines read
            // container.Pin.PinClickBehaviour, so Pin must not be null.
            if (container.Pin == null)
            {
                container.Pin = new PinStyle()
                {
                    BackgroundColor = DefaultColors.PinBackgroundDefault,
                    FontFamily = Font.Default.ToString(),
                    FontSize = DefaultFonts.Size,
                    ContextColor = DefaultColors.PinText,
                    Type = PinType.None
                };
            }

            // Chooses the starting point in this order: the last saved user position with
            // InitialRadius, then the container's InitialPosition with InitialRadius, and
            // otherwise the MapDefaults coordinates with InitialRadiusNoPosition.
            MapPOI mapPosition = Resolver.Resolve<IDataPersistenceService>().Load<MapPOI>(pathLastUserPosition);
            double radius = container.InitialRadius;

            if (mapPosition == null)
            {
                if (container.InitialPosition != null)
                {
                    mapPosition = container.InitialPosition;
                    radius = container.InitialRadius;
                }
                else
                {
                    mapPosition = new MapPOI()
                    {
                        Latitude = MapDefaults.InitialLatitude,
                        Longitude = MapDefaults.InitialLongitude,
                    };
                    radius = MapDefaults.InitialRadiusNoPosition;
                }
            }

            Map = new EnhancedMap(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(mapPosition.Latitude, mapPosition.Longitude), Distance.FromMeters(radius)))
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Map.SnapshotStorageKey = Container.GenericReportingContainerId;
            Map.ShouldTakeSnapshots = Container.ShouldTakeSnapshots;

            Map.IsShowingUser = container.ShowUserPosition;
            Map.DeviceImgAsPin = container.DeviceImgAsPin;
            Map.ShowPinPopup = container.ShowPinPopup;
            Map.ClusterMapMarkers = container.ClusterMapMarkers;
            Map.PinStyle = Container.Pin;
            Map.PinButtonClickBehaviour = container.Pin.PinClickBehaviour;
            Map.OnMarkerClickedFunc = OnMarkerClicked;
            // The map calls this when the user switches auto-zoom. It sets the field, the query
            // filter and the context-menu entry together. Find returns null when the menu has no
            // "__AutoZoomFilter__" filter, so that entry must exist.
            Map.EnableAutoZoom = (enable) =>
            {
                IsAutoZooming = enable;
                DataQueryParameters.Filters["__AutoZoomFilter__"] = enable;
                Container.ContextMenu.Filters.Find(filter => filter.Id == "__AutoZoomFilter__").IsSelected = enable;
            };

            return Map;
        }

        /// <summary>
        /// Shows or hides the reporting config view. Swipes reuse this with null arguments.
        /// </summary>
        private void OnMapOptionsButtonClicked(object sender, EventArgs evArgs)
        {
            GenericReportingConfigView.IsVisible = !GenericReportingConfigView.IsVisible;
        }
        /// <summary>
        /// Entry point used by Refresh to push data it built itself into the normal reload step.
        /// </summary>
        public async Task OnExternalDataReloaded(MapResponse data)
        {
            await OnDataReloaded(data);
        }
        /// <summary>
        /// Picks a reload path by pin type, where PinType.None selects OnDataReloadOld. The two
        /// paths run the same steps.
        /// </summary>
        protected override async Task OnDataReloaded(MapResponse data)
        {
            if (Container.Pin.Type == PinType.None)
            {
                await OnDataReloadOld(data);
            }
            else
            {
                await OnDataReloadNew(data);
            }
        }
        /// <summary>
        /// Turns icon paths into full image URLs in place, centers on the user only on the first
        /// load, and then fits the map to the data. Markers are added after AutoZoom, but they sit
        /// on route points that AutoZoom already counts, so the zoom does not change. AutoZoom
        /// loops over data.POIs, so the list must not be null.
        /// </summary>
        private async Task OnDataReloadNew(MapResponse data)
        {
            if (data.POIs != null)
            {
                foreach (MapPOI poi in data.POIs)
                {
                    if (!string.IsNullOrWhiteSpace(poi.IconUrl))
                    {
                        poi.IconUrl = UITools.GetImageUrl(poi.IconUrl);
                    }
                }
            }

            if (IsFirstLoad)
            {
                IsFirstLoad = false;
                if (Container.ShowUserPosition)
                {
                    await MoveToUserPosition();
                }
            }
            if (IsAutoZooming)
            {
                await AutoZoom(data.POIs, data.Routes);
            }
            AddRouteStartAndFinishMarkers(data);
            Map.POIs = data.POIs;
            Map.Routes = data.Routes;
        }

        /// <summary>
        /// Same steps as OnDataReloadNew; see there for the order and the preconditions.
        /// </summary>
        private async Task OnDataReloadOld(MapResponse data)
        {
            if (data.POIs != null)
            {
                foreach (MapPOI poi in data.POIs)
                {
                    if (!string.IsNullOrWhiteSpace(poi.IconUrl))
                    {
                        poi.IconUrl = UITools.GetImageUrl(poi.IconUrl);
                    }
                }
            }

            if (IsFirstLoad)
            {
                IsFirstLoad = false;
                if (Container.ShowUserPosition)
                {
                    await MoveToUserPosition();
                }
            }
            if (IsAutoZooming)
            {
                await AutoZoom(data.POIs, data.Routes);
            }
            AddRouteStartAndFinishMarkers(data);
            Map.POIs = data.POIs;
            Map.Routes = data.Routes;
        }

        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
            //do nothing
        }

        /// <summary>
        /// Adds marker POIs into data.POIs in place. A one-point route gets one unnamed marker, a
        /// longer route gets localized START and FINISH markers at its first and last points, and
        /// an empty route gets none. For example, a route of 5 points adds two POIs, from points 0
        /// and 4. data.POIs must not be null when any route has points.
        /// </summary>
        private void AddRouteStartAndFinishMarkers(MapResponse data)
        {
            if (data.Routes != null)
            {
                foreach (MapRoute route in data.Routes)
                {
                    if (route.Points != null)
                    {
                        // Add start point, or start and end points
                        if (route.Points.Count == 1)
                        {
                            MapPOI singlePoint = MapPOI.FromMapPoint(route.Points[0]);
                            data.POIs.Add(singlePoint);
                        }
                        else if (route.Points.Count > 1)
                        {
                            MapPOI startPoint = MapPOI.FromMapPoint(route.Points[0]);
                            startPoint.Name = Language.Language.Instance.GetText("START");
                            data.POIs.Add(startPoint);
                            MapPOI endPoint = MapPOI.FromMapPoint(route.Points[route.Points.Count - 1]);
                            endPoint.Name = Language.Language.Instance.GetText("FINISH");
                            data.POIs.Add(endPoint);
                        }
                    }
                }
            }
        }

        protected override async Task LoadData(bool force)
        {
            // Reporting containers never query Container.DataUrl. A forced load is skipped while
            // this view is a bound client, because updates then arrive through OnConfigChanged.
            // Otherwise a forced load does a full Refresh, and an unforced one refreshes only
            // latest positions, which Refresh drops unless config.IsUpdateLastPosition is set.
            if (Container.GenericReportingContainerId != null)
            {
                var config = Controller.GetConfig(Container.GenericReportingContainerId);
                if (config != null)
                {
                    if (force && Controller.IsClientBound(Container.GenericReportingContainerId, this))
                        return;
                    await Refresh(config, !force);
                }
                return;
            }

            // Applies the saved auto-zoom choice before loading, so the reload below honours it,
            // and ticks the matching menu entry.
            if (DataQueryParameters.Filters.ContainsKey("__AutoZoomFilter__"))
            {
                var isAutoZooming = DataQueryParameters.Filters["__AutoZoomFilter__"];
                if (isAutoZooming != this.IsAutoZooming)
                {
                    this.IsAutoZooming = isAutoZooming;
                }
                Container.ContextMenu.Filters.Find(filter => filter.Id == "__AutoZoomFilter__").IsSelected = isAutoZooming;
            }

            var mapRequest = new MapRequest();
            // Every other filter key is a POI data URL. Selected ones go into the request, and
            // each key's menu entry is updated. Find needs a menu filter for every key, or the
            // assignment throws.
            foreach (string filteredDataUrl in DataQueryParameters.Filters.Keys)
            {
                if (filteredDataUrl == "__AutoZoomFilter__")
                    continue;

                bool isSelected = DataQueryParameters.Filters[filteredDataUrl];
                if (isSelected)
                {
                    mapRequest.SelectedPOIs.Add(filteredDataUrl);
                }

                // Set selected states on context menu
                Container.ContextMenu.Filters.Find(filter => filter.Id == filteredDataUrl).IsSelected = isSelected;
            }

            // Via settings selected device might be set
            if (Container.ShowSelectedDeviceOnly)
            {
                // Adds the device DB id stored under DefaultSettings.UrlPlaceholderDeviceDBId to
                // the selected POIs.
                mapRequest.SelectedPOIs.Add(Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceDBId));
            }
            // Load data and send it to subscribers
            MapResponse data = await NorsaLixClient.PostDataAsync<MapRequest, MapResponse>(Container.DataUrl, mapRequest);
            // On an error response nothing further runs and the map keeps its current content.
            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
                return;
            }

            // devices collects ids of POIs matched to real devices. Feature values are requested
            // only for those, so when pin popups are off no device ids are sent.
            var devices = new List<long>();
            var features = new List<int>();
            var pinDetailsFeatures = new List<int>();
            var pinColorFeatures = new List<int>();
            if (Container.conditionalFormatters != null)
            {
                // Each conditional formatter contributes its feature id as a marker-colour
                // feature.
                pinColorFeatures.AddRange(Container.conditionalFormatters.Select(m => m.featureId));
            }
            // Popup details are built only when popups are shown and there is either a PinDataURLs
            // or a PinDataConfigs entry. One device list is fetched for all POIs.
            if (Container.ShowPinPopup &&
                ((Container.PinDataURLs != null && Container.PinDataURLs.Length > 0) || (Container.PinDataConfigs != null && Container.PinDataConfigs.Count > 0)))
            {
                var fetchedDevices = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);
                if (Container.PinDataURLs != null && Container.PinDataURLs.Length > 0)
                {
                    // Entries that are plain digits after trimming are feature ids, and the
                    // reverse-geocode placeholder is left for the loop below. For example, {"12",
                    // " 7", "abc"} gives 12 and 7, because int.Parse accepts surrounding spaces.
                    pinDetailsFeatures.AddRange(
                        Container.PinDataURLs
                            .Where(mn => !mn.Contains(DefaultSettings.UrlPlaceholderReverseGeocodeAddress) && mn.Trim().All(char.IsDigit))
                            .Select(int.Parse));
                }
                foreach (MapPOI poi in data.POIs)
                {
                    // Starts from the POI's existing Details, so new text is appended after
                    // whatever the server sent.
                    var sb = new StringBuilder(poi.Details);
                    bool foundDevice = false;
                    foreach (DeviceGroup group in fetchedDevices.ResultList)
                    {
                        foreach (DeviceDto device in group.Devices)
                        {
                            // A POI matches a device when its Id equals the device id as a string.
                            // The first match ends both loops, and each reverse-geocode
                            // placeholder entry then appends the POI's address, followed by a
                            // newline.
                            if (device.Id.ToString().Equals(poi.Id))
                            {
                                devices.Add(device.Id);
                                foundDevice = true;
                                if (Container.PinDataURLs == null || Container.PinDataURLs.Length == 0)
                                    break;
                                foreach (var mn in Container.PinDataURLs)
                                {
                                    if (mn.Contains(DefaultSettings.UrlPlaceholderReverseGeocodeAddress))
                                    {
                                        var reverseGeocode = await NorsaLixClient.GetReverseGeocodeAsync(poi.Latitude, poi.Longitude, false);
                                        var address = reverseGeocode.GetAddress(Language.Language.Instance.GetText("LOCATION_LABEL")).Trim();
                                        if (!string.IsNullOrEmpty(address))
                                            sb.Append(address).Append('\n');
                                    }
                                }
                                break;
                            }
                        }

                        if (foundDevice)
                            break;
                    }
                    poi.Details = sb.ToString();
                }
            }

            // Detail features come first, then colour features not already among them. For
            // example, details {12, 7} and colours {7, 30} give {12, 7, 30}.
            features.AddRange(pinDetailsFeatures);
            features.AddRange(pinColorFeatures.FindAll(mn => !pinDetailsFeatures.Contains(mn)));
            // Asks store "0" for values in a window of 15552000 seconds, which is 180 days, before
            // now.
            var dictio = await GetFeatureData("0", 15552000L, features, devices);

            foreach (var poi in data.POIs)
            {
                // Appends detail feature values without titles. For colour, each colour feature
                // that has a value for this POI sets MarkerColor through the first formatter with
                // that feature id, so the last such feature in the list wins.
                LoopTroughFeaturesAddValuesToPoi(dictio, poi, pinDetailsFeatures, null);
                foreach (var feat in pinColorFeatures)
                {
                    if (Container.conditionalFormatters.Any(mn => mn.featureId == feat) && dictio.ContainsKey(poi.Id) && dictio[poi.Id].ContainsKey(feat))
                        poi.MarkerColor = Container.conditionalFormatters.First(mn => mn.featureId == feat).CalculateFeatureColorValue(dictio[poi.Id][feat]);
                }
            }
            // Each popup data config is fetched separately with its own store number, interval and
            // titles, and the values are appended after those above.
            if (Container.PinDataConfigs != null)
            {
                foreach (PinCandyDataConfig item in Container.PinDataConfigs)
                {
                    await SetCandyFeatures(item, data.POIs, devices);
                }
            }

            // Error responses return before feature enrichment. OnDataErrorAsync does nothing
            // here.
            if (data.IsError())
            {
                OnDataErrorAsync(data.GetErrorMessage());
            }
            else
            {
                await OnDataReloaded(data);
            }
        }

        /// <summary>
        /// Fetches one config's features for the known devices and appends them, titled by
        /// position, to every POI.
        /// </summary>
        async Task SetCandyFeatures(PinCandyDataConfig config, List<MapPOI> pois, List<long> devices)
        {
            var features = config.FeatureIds.ToList();
            Dictionary<string, Dictionary<int, string>> dictio = await GetFeatureData(config.CandySourceNumber, config.Interval, features, devices);
            foreach (MapPOI poi in pois)
            {
                LoopTroughFeaturesAddValuesToPoi(dictio, poi, features, config.FeatureTitles);
            }
        }

        /// <summary>
        /// The window ends now in Unix seconds and reaches interval seconds back. For example,
        /// interval 3600 gives the last hour. The store number is formatted into
        /// CandyStoreDeviceDataUrl.
        /// </summary>
        private async Task<Dictionary<string, Dictionary<int, string>>> GetFeatureData(string candyStoreNumber, long interval, List<int> features, List<long> devices)
        {
            var to = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            var from = to - interval;
            var strurl = String.Format(DefaultSettings.CandyStoreDeviceDataUrl, candyStoreNumber);
            var data = await MapOptionsService.GetFeatureValues(strurl, devices, features, from, to);
            return data;
        }

        /// <summary>
        /// Appends one line per feature that has a value for poi.Id, in feature order. Titles are
        /// matched by index, and features beyond the title array get the value alone. For example,
        /// features {5, 9} with titles {"Temp: "} append "\nTemp: 21" and then "\n" plus the value
        /// of feature 9. An empty dictionary leaves Details unchanged.
        /// </summary>
        private void LoopTroughFeaturesAddValuesToPoi(Dictionary<string, Dictionary<int, string>> dictio, MapPOI poi, List<int> features, string[] featureTitles)
        {
            if (dictio.Count != 0)
            {
                for (int i = 0; i < features.Count; i++)
                {
                    // POIs without feature data are skipped.
                    if (dictio.ContainsKey(poi.Id) && dictio[poi.Id].ContainsKey(features[i]))
                    {
                        if (featureTitles != null && featureTitles.Length > i)
                        {
                            poi.Details += "\n" + featureTitles[i] + dictio[poi.Id][features[i]];
                        }
                        else
                        {
                            poi.Details += "\n" + dictio[poi.Id][features[i]];
                        }
                    }
                }
            }
        }

        protected override void OnDataErrorAsync(string message)
        {
        }

        /// <summary>
        /// Centers on the user with InitialRadius and saves that position for CreateMap. It does
        /// nothing when geolocation is off, and an exception from GetPositionAsync propagates to
        /// the caller.
        /// </summary>
        private async Task MoveToUserPosition()
        {
            if (Geolocator.IsGeolocationEnabled)
            {
                // Make sure geolocator is listening and stop it again after usage
                bool deactivateGeolocatorAfterUsage = false;
                // Listening starts here only if it was off, and the finally block stops only what
                // this method started, so a listener owned elsewhere keeps running.
                if (!Geolocator.IsListening)
                {
                    deactivateGeolocatorAfterUsage = true;
                    Geolocator.StartListening(MapDefaults.ListenerMinTimeMillis, MapDefaults.ListenerMinDistanceMeters);
                }

                Position cachedPosition;
                try
                {
                    cachedPosition = await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout);
                }
                finally
                {
                    if (deactivateGeolocatorAfterUsage)
                    {
                        Geolocator.StopListening();
                    }
                }
                Xamarin.Forms.Maps.Position loc = new Xamarin.Forms.Maps.Position(cachedPosition.Latitude, cachedPosition.Longitude);
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(loc, Distance.FromMeters(Container.InitialRadius)));

                // save latest user pos for re-making of map
                Resolver.Resolve<IDataPersistenceService>().Save(pathLastUserPosition, new MapPOI()
                {
                    Latitude = cachedPosition.Latitude,
                    Longitude = cachedPosition.Longitude,
                });
            }
        }

        /// <summary>
        /// Fits the map around all POIs, all route points and, when shown and available, the user
        /// position.
        /// </summary>
        private async Task AutoZoom(List<MapPOI> pois, List<MapRoute> routes)
        {
            Position userPosition = null;
            // Only include user position when showing it
            if (Container.ShowUserPosition && Geolocator.IsGeolocationEnabled)
            {
                // Make sure geolocator is listening and stop it again after usage
                bool deactivateGeolocatorAfterUsage = false;
                if (!Geolocator.IsListening)
                {
                    deactivateGeolocatorAfterUsage = true;
                    Geolocator.StartListening(MapDefaults.ListenerMinTimeMillis, MapDefaults.ListenerMinDistanceMeters);
                }

                try
                {
                    // A failed or timed-out position is ignored, and the zoom goes ahead without
                    // it.
                    userPosition = await Geolocator.GetPositionAsync(MapDefaults.UserPositionTimeout);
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
            foreach (MapPOI poi in pois)
            {
                positions.Add(poi.ToPosition());
            }
            if (userPosition != null)
            {
                positions.Add(userPosition);
            }
            if (routes != null)
            {
                foreach (MapRoute route in routes)
                {
                    if (route.Points != null)
                    {
                        foreach (MapPoint point in route.Points)
                        {
                            positions.Add(point.ToPosition());
                        }
                    }
                }
            }

            // Radius is the largest DistanceFrom value to the spherical center, doubled and passed
            // to Distance.FromMeters. For example, points at 300 and 500 from the center give
            // 1000. A zero radius, from one point or identical points, falls back to
            // InitialRadius. With no positions the map does not move.
            if (positions.Count > 0)
            {
                Position center = GetCentralGeoCoordinate(positions);
                Xamarin.Forms.Maps.Position loc = new Xamarin.Forms.Maps.Position(center.Latitude, center.Longitude);
                double radius = 0;
                foreach (Position position in positions)
                {
                    double distance = position.DistanceFrom(center);
                    if (distance > radius)
                        radius = distance;
                }

                double AdaptedRadius = (radius == 0) ? Container.InitialRadius : radius * 2;
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(loc, Distance.FromMeters(AdaptedRadius)));
            }
        }

        /// <summary>
        /// Finds the mean direction on a sphere: each point becomes a unit vector, the vectors are
        /// averaged, and the average is turned back into degrees. For example, (0,0) and (0,90)
        /// average to X=0.5, Y=0.5, Z=0, which gives latitude 0 and longitude 45. A single point is
        /// returned as it is. The caller never passes an empty list, which would divide by zero.
        /// </summary>
        public static Position GetCentralGeoCoordinate(IList<Position> geoCoordinates)
        {
            if (geoCoordinates.Count == 1)
            {
                return geoCoordinates.Single();
            }

            double X = 0;
            double Y = 0;
            double Z = 0;

            foreach (Position geoCoordinate in geoCoordinates)
            {
                var lat = geoCoordinate.Latitude * Math.PI / 180;
                var lon = geoCoordinate.Longitude * Math.PI / 180;

                X += Math.Cos(lat) * Math.Cos(lon);
                Y += Math.Cos(lat) * Math.Sin(lon);
                Z += Math.Sin(lat);
            }

            var total = geoCoordinates.Count;

            X = X / total;
            Y = Y / total;
            Z = Z / total;

            var centralLongitude = Math.Atan2(Y, X);
            var centralSquareRoot = Math.Sqrt(X * X + Y * Y);
            var centralLatitude = Math.Atan2(Z, centralSquareRoot);

            return new Position
            {
                Latitude = centralLatitude * 180 / Math.PI,
                Longitude = centralLongitude * 180 / Math.PI
            };
        }

        /// <summary>
        /// Only POIs with a DataUrl open a popup. The popup appears at once with a spinner, and its
        /// content is filled in after the partial UI loads.
        /// </summary>
        private async Task OnMarkerClicked(MapPOI poi)
        {
            if (poi == null || string.IsNullOrWhiteSpace(poi.DataUrl))
            {
                return;
            }

            double widthPercent = 0.8;

            // Create content that is shown initially
            ContentView loadingView = new ContentView();
            // The spinner area takes relative size (1, 0.2). The transparent close button above it
            // takes (1, 0.8), so tapping anywhere outside the details dismisses the popup.
            Size absoluteSize = UITools.CalculateAbsoluteSize(new Size(1, 1 - widthPercent));
            loadingView.WidthRequest = absoluteSize.Width;
            loadingView.HeightRequest = absoluteSize.Height;
            loadingView.Content = new ActivityIndicator()
            {
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            };

            StackLayout bottomLayout = new StackLayout();
            absoluteSize = UITools.CalculateAbsoluteSize(new Size(1, 1));
            bottomLayout.WidthRequest = absoluteSize.Width;
            bottomLayout.HeightRequest = absoluteSize.Height;
            bottomLayout.Orientation = StackOrientation.Vertical;
            bottomLayout.VerticalOptions = LayoutOptions.EndAndExpand;
            bottomLayout.Padding = new Thickness(0);
            bottomLayout.Spacing = 0;

            absoluteSize = UITools.CalculateAbsoluteSize(new Size(1, widthPercent));
            Button close = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = string.Empty,
                Command = new Command(() => PopupLayout.DismissPopup()),
                WidthRequest = absoluteSize.Width,
                HeightRequest = absoluteSize.Height,
                Opacity = 0
            };

            bottomLayout.Children.Add(close);
            bottomLayout.Children.Add(loadingView);
            PopupLayout.ShowPopup(bottomLayout, Content, PopupLayout.PopupLocation.RightTop, 0, 0);

            // Load actual data and update loading view with it
            ViewContainer viewContainer = await Resolver.Resolve<ITMatixClient>().GetPartialUIStructureAsync(poi.DataUrl);
            Dictionary<string, IDataAware> dataAwareViews = new Dictionary<string, IDataAware>();

            View view = new AbstractContainerViewBuilder(new AbstractContainerViewBuilderParams()
            {
                Container = viewContainer,
                NavigationFunc = NavigationFunc,
                DataAwareViews = dataAwareViews,
                LandaRialication = LandaRialication,
                DeviceSelection = DeviceSelection
            }).Build();
            loadingView.Content = view;

            // Invalidate all databound views, because data are possibly outdated
            foreach (IDataAware dataAw in dataAwareViews.Values)
            {
                await dataAw.ReloadDataAsync();
            }
        }

        /// <summary>
        /// Tear-down: stops the geolocator if allowed, detaches swipe handling and unbinds from the
        /// reporting controller.
        /// </summary>
        public void Close()
        {
            StopGeoLocator();
            SwipeGestureHandler.RemoveView(this);
            Controller.UnbindClient(Container.GenericReportingContainerId, this);
        }

        private bool HasBackgroundSenderConfigured()
        {
            return Resolver.Resolve<IBackgroundSenderService>().IsRunning();
        }

        /// <summary>
        /// Stops listening only when the background sender service is not running. While it runs,
        /// the geolocator keeps listening.
        /// </summary>
        private void StopGeoLocator()
        {
            if (Geolocator != null && !HasBackgroundSenderConfigured() && Geolocator.IsListening)
            {
                Geolocator.StopListening();
            }
        }

        /// <summary>
        /// Rebuilds the map from a reporting config. With isUpdateLastPosition, the method
        /// refreshes only CachedLatestPOIs, and only when the config asks for it, so earlier tracks
        /// and POIs stay on screen.
        /// </summary>
        private async Task Refresh(GenericReportingConfig config, bool isUpdateLastPosition)
        {
            if (config == null)
            {
                return;
            }
            if (isUpdateLastPosition && !config.IsUpdateLastPosition)
            {
                return;
            }
            List<DeviceDto> activeDevices = config.Devices;
            if (isUpdateLastPosition)
            {
                CachedLatestPOIs = new List<MapPOI>();
                // The rest of this method, including the map update, continues on the captured
                // context.
                var locationDict = await MapOptionsService.GetMapEvents(config.GenericReportingTime.CallbackUrl, activeDevices, config.GenericReportingTime.PosFeature, config.FromTimeStamp, config.UntilTimeStamp);
                foreach (var deviceLocationPair in locationDict)
                {
                    // Events are sorted newest first, and each device with at least one event
                    // contributes its newest position as a POI named after the device.
                    var listLocations = deviceLocationPair.Value.OrderByDescending(listItem => listItem.Time).ToList();
                    if (listLocations != null && listLocations.Count > 0)
                    {
                        var lastLoc = deviceLocationPair.Value.OrderByDescending(listItem => listItem.Time).First();
                        CachedLatestPOIs.Add(new MapPOI()
                        {
                            Id = deviceLocationPair.Key.Id + "",
                            IconUrl = deviceLocationPair.Key.Image,
                            Name = deviceLocationPair.Key.Name,
                            Latitude = lastLoc.Latitude,
                            Longitude = lastLoc.Longitude,

                        });
                    }
                }
            }
            else
            {
                // A full reload drops old POIs and routes. Latest positions are kept when the
                // config also refreshes them, so they don't vanish until the next position update.
                CachedPOIs.Clear();
                CachedRoutes.Clear();
                if (!config.IsUpdateLastPosition)
                {
                    CachedLatestPOIs.Clear();
                }

                if (activeDevices != null && activeDevices.Count > 0)
                {
                    if (config.LoadByTime)
                    {
                        await PrepareMapArtefacts2(config, activeDevices);
                    }
                    else
                    {
                        // Without LoadByTime, each selected route's coordinates are fetched for
                        // its own start and end timestamps and appended.
                        foreach (var selectedRoute in config.SelectedRoutes)
                        {
                            var mapRoutes =
                                await MapOptionsService.GetMapRouteCoordinates(config.GenericReportingTime.CallbackUrl,
                                    activeDevices, config.SelectedTrip.RoutePosFeature,
                                    selectedRoute.Route.StartTimestamp,
                                    selectedRoute.Route.EndTimestamp);

                            CachedRoutes.AddRange(mapRoutes);
                        }
                    }
                }
            }

            //Create new MapResponse-Dto to send to map view
            var allPois = new List<MapPOI>();
            allPois.AddRange(CachedLatestPOIs);
            allPois.AddRange(CachedPOIs);

            await OnExternalDataReloaded(new MapResponse()
            {
                POIs = allPois,
                Routes = CachedRoutes
            });
        }

        /// <summary>
        /// Loads events for the config's time range. With ShowTracks each device becomes one route,
        /// and otherwise every event becomes a POI carrying the device id, image and name.
        /// </summary>
        private async Task PrepareMapArtefacts2(GenericReportingConfig config, List<DeviceDto> activeDevices)
        {
            var devices = new List<long>();
            foreach (var device in activeDevices)
            {
                devices.Add(device.Id);
            }

            // Feature ids come from the described Features map, or from DataFeatures when that map
            // is empty. Values are fetched only when there is at least one id.
            var featDescriptions = config.GenericReportingTime.Features != null ? config.GenericReportingTime.Features : new Dictionary<string, NorsaLix.BaseKit.DTOs.Feature>();
            var features = new List<int>();
            foreach (var kvp in featDescriptions)
            {
                features.Add(kvp.Value.Id);
            }

            if (features.Count == 0)
            {
                features.AddRange(config.GenericReportingTime.DataFeatures);
            }

            Dictionary<string, Dictionary<int, string>> featData = null;
            if(features.Count>0)
            featData = await MapOptionsService.GetFeatureValues(config.GenericReportingTime.CallbackUrl, devices, features, config.FromTimeStamp, config.UntilTimeStamp);

            var locationDict = await MapOptionsService.GetMapEvents(config.GenericReportingTime.CallbackUrl, activeDevices, config.GenericReportingTime.PosFeature, config.FromTimeStamp, config.UntilTimeStamp);
            foreach (var deviceLocationPair in locationDict)
            {
                if (config.ShowTracks)
                {
                    // One width-4 track per device, with its points ordered by event Id.
                    CachedRoutes.Add(new MapRoute()
                    {
                        Id = deviceLocationPair.Key.Id + "",
                        Points = deviceLocationPair.Value
                            .Select(listItem => new MapPoint
                            {
                                Id = listItem.Id, Latitude = listItem.Latitude, Longitude = listItem.Longitude
                            })
                            .ToList()
                            .OrderBy(x=>x.Id).ToList(),
                        Width = 4,
                    });
                }
                else
                {
                    foreach (var devLoc in deviceLocationPair.Value)
                    {
                        var poi = new MapPOI()
                        {
                            Id = deviceLocationPair.Key.Id + "",
                            Latitude = devLoc.Latitude,
                            Longitude = devLoc.Longitude,
                            IconUrl = deviceLocationPair.Key.Image,
                            Name = deviceLocationPair.Key.Name,
                        };
                        CachedPOIs.Add(poi);
                        
                        // Appends "\n" + feature name + value for each described feature the
                        // device has. This loop runs only with described features, and it needs
                        // featData to contain an entry for every device id.
                        foreach (var kvp in featDescriptions)
                        {
                            if (featData[deviceLocationPair.Key.Id + ""].ContainsKey(kvp.Value.Id))
                            {
                                poi.Details += "\n" + kvp.Value.Name +
                                             featData[deviceLocationPair.Key.Id + ""][kvp.Value.Id];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same event loading as PrepareMapArtefacts2, without feature details. Its POIs take the
        /// event Id, not the device id.
        /// </summary>
        private async Task PrepareMapArtefacts(GenericReportingConfig config, List<DeviceDto> activeDevices)
        {
            var locationDict = await MapOptionsService.GetMapEvents(config.GenericReportingTime.CallbackUrl, activeDevices, config.GenericReportingTime.PosFeature, config.FromTimeStamp, config.UntilTimeStamp);
            foreach (var deviceLocationPair in locationDict)
            {
                if (config.ShowTracks)
                {
                    CachedRoutes.Add(new MapRoute()
                    {
                        Id = deviceLocationPair.Key.Id + "",
                        Points = deviceLocationPair.Value
                            .Select(listItem => new MapPoint
                            {
                                Id = listItem.Id, Latitude = listItem.Latitude, Longitude = listItem.Longitude
                            })
                            .ToList()
                            .OrderBy(x => x.Id).ToList(),
                        Width = 4,
                    });
                }
                else
                {
                    foreach (var devLoc in deviceLocationPair.Value)
                    {
                        CachedPOIs.Add(new MapPOI()
                        {
                            Id = devLoc.Id,
                            Latitude = devLoc.Latitude,
                            Longitude = devLoc.Longitude,
                            IconUrl = deviceLocationPair.Key.Image,
                            Name = deviceLocationPair.Key.Name
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Controller callback: any config change triggers a full reload.
        /// </summary>
        public async Task OnConfigChanged(GenericReportingConfig config)
        {
            await Refresh(config, false);
        }

        public string ClientId
        {
            get { return Container.Id; }
        }
    }
}
