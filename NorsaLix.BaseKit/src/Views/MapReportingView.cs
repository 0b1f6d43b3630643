/*
 * Shows devices as pins on a Xamarin.Forms map, fed by a server-sent-event reporting stream. The
 * constructor builds the map and positions it, while OnAppearing binds to an optional device
 * selector and starts the live-location stream. Starting a stream fetches the devices, builds the
 * feature list, then validates and starts the stream on a background task, alongside a device
 * status poll. Every stream message, and every replay of the last one after a status poll, goes
 * through ProcessNewMessage, which rebuilds the pin dictionary. OnConfigChanged, OnDisappearing
 * and StopStreaming tear the stream down, and a long press on a popup navigates to a link chosen
 * by device group.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Implements IReportingRenderer so a device selector container can push a new configuration
    /// through OnConfigChanged, and IViewLifecycle whose OnAppearing and OnDisappearing start and
    /// stop the stream.
    /// </summary>
    public class MapReportingView : ContentView, IViewLifecycle, IReportingRenderer, ILiveDataAware
    {
        /// <summary>
        /// Holds every display setting read below: feature ids, popup options, links, positions and
        /// the datasource and customer UUIDs sent with the stream config.
        /// </summary>
        private MapReportingContainer Container { get; set; }

        private ITMatixClient NorsaLixClient { get; set; }

        private ReportingClientSSE ReportingClient { get; set; }

        protected ErrorMessageService ErrorMessageService { get; set; }

        private GeoLocationService GeoLocationService { get; set; }

        protected ReportingComponentsMessenger ReportingMessenger { get; set; }

        /// <summary>
        /// Comes from the selector. When it is non-null, its DeviceUUIDs replace every other source
        /// of devices to stream.
        /// </summary>
        private DeviceMapReportingConfiguration DeviceMapReportingConfiguration { get; set; }

        /// <summary>
        /// Filled by PrepareDeviceUUIDsOfInterest at each stream start and read by GetDeviceById
        /// and Map_LongPopUpClick, so it is null until the first start has fetched devices.
        /// </summary>
        private List<DeviceDto> Devices { get; set; }

        private MapPoint userPoint;

        /// <summary>
        /// Written by the RefreshDeviceStatus loop on a background task and read by
        /// ProcessNewMessage to colour pins. It is null until the first poll returns.
        /// </summary>
        private DeviceStatusResponse DeviceStatusResponse;

        /// <summary>
        /// A new source is made for each stream start, so cancelling it stops only the status poll
        /// of that start.
        /// </summary>
        private System.Threading.CancellationTokenSource deviceStatusCancellationToken;

        /// <summary>
        /// The status poll replays this message after each poll, so pins pick up status changes
        /// without waiting for a new stream message.
        /// </summary>
        private ReportingMessageBase lastReportingMessage;

        private EnhancedMapReporting Map { get; set; }

        private Func<string, Task> NavigationFunc { get; set; }

        private LandaRialication LandaRialication { get; set; }

        /// <summary>
        /// Only builds and positions the map; no stream starts until OnAppearing or ReloadStream
        /// runs.
        /// </summary>
        public MapReportingView(MapReportingContainer container, Func<string, Task> navigationFunc, LandaRialication landaRia)
        {
            NavigationFunc = navigationFunc;
            LandaRialication = landaRia;

            NorsaLixClient = XLabs.Ioc.Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = XLabs.Ioc.Resolver.Resolve<ReportingComponentsMessenger>();
            ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();

            GeoLocationService = XLabs.Ioc.Resolver.Resolve<GeoLocationService>();

            Container = container;

            // Created up front so OnDisappearing and PrepareMapDataForLiveLocation can call Cancel
            // before any stream has started.
            deviceStatusCancellationToken = new System.Threading.CancellationTokenSource();

            PrepareMap();
            // Must follow PrepareMap, because PrepareContainerData writes to the Map it creates.
            PrepareContainerData(Container);
        }

        public void OnConfigChanged(BaseReportingConfiguration config)
        {
            // The map streams the selector's new devices; the pins of the old stream go.
            DeviceMapReportingConfiguration = config as DeviceMapReportingConfiguration;
            StopStreaming();
            // Cleared so the status poll cannot replay a message about the previous devices onto
            // the emptied map.
            lastReportingMessage = null;
            Map.POIs = new Dictionary<string, MapReportingPOI>();
            // Restarts the stream. If a selector id is set, OnAppearing also reloads
            // DeviceMapReportingConfiguration from the messenger, replacing the value assigned
            // above.
            OnAppearing();
        }

        /// <summary>
        /// Uses the container id, which is also the id OnDisappearing passes to UnbindRenderer.
        /// </summary>
        public string RendererId => Container.Id;

        public string CallbackGroup => null;

        /// <summary>
        /// Sets the camera to the user's position when FocusUserPosition is set, or else to
        /// InitialPosition when it is not the default. Otherwise the map keeps its own starting
        /// view.
        /// </summary>
        private void PrepareMap()
        {
            Map = new EnhancedMapReporting()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                FocusUserPosition = Container.FocusUserPosition,
                InitialRadius = Container.InitialRadius
            };

            Content = Map;
            Map.IsShowingUser = Container.FocusUserPosition;
            Map.FocusUserPosition = Container.FocusUserPosition;
            // userLang receives the default longitude and userLat the default latitude.
            Map.userLang = MapDefaults.InitialLongitude;
            Map.userLat = MapDefaults.InitialLatitude;
            Map.userPosition = userPoint;
            if (Container.FocusUserPosition)
            {
                // Not awaited, so the constructor returns before the user position has been
                // fetched and the map has moved.
                MoveToUserPosition();
            }
            else if(Container.InitialPositionNotDefault())
            {
                MoveToInitialPosition();
            }
        }

        /// <summary>
        /// Copies the container's pin, image, clustering and selection flags onto the map.
        /// </summary>
        private void PrepareContainerData(MapReportingContainer container)
        {
            Map.PinButtonClickBehaviour = container.PinClickBehaviour;

            Map.ShowDeviceImage = container.DevicePopup.ShowDeviceImage;

            Map.ClusterMarkers = container.ClusterMapMarkers;

            Map.OnlyShowSelectedDevice = container.DisplaySelectedDeviceOnly;

            // The constructor runs this once per view, so the handler is attached only once.
            Map.LongPopUpClick += Map_LongPopUpClick;
        }

        /// <summary>
        /// Public restart of the stream. It goes through the content-type switch, like OnAppearing.
        /// </summary>
        public void ReloadStream()
        {
            PrepareMapData();
        }

        private void PrepareMapData()
        {
            // Only the livelocation content type starts a stream; any other type leaves the map
            // without data.
            switch (Container.MapContent)
            {
                case MapReportingContainer.MapContentType.livelocation:
                    PrepareMapDataForLiveLocation();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves the long-pressed pin to a device, records it as selected and navigates to a
        /// link. For example, with Container.Link "/a", no container group links, and a global
        /// entry mapping group 7 to "/b", a device in group 7 navigates to "/b". A device in no
        /// listed group navigates to "/a", and an empty link does nothing.
        /// </summary>
        private async void Map_LongPopUpClick(object sender, System.EventArgs e)
        {
            // The event arguments are used as ReportingPoiEventArgs; the pin's Id is the device
            // UUID set in ProcessNewMessage.
            ReportingPoiEventArgs args = e as ReportingPoiEventArgs;
            ApplicationData data = new ApplicationData();
            data.Load();

            DeviceDto device = null;
            foreach(DeviceDto dev in Devices)
            {
                if (args.Poi.Id.Equals(dev.UUID))
                {
                    device = dev;
                    break;
                }                
            }
            if (device != null)
            {
                // The selection is saved under the application id before the links are resolved
                // and navigation runs.
                data.SelectDevice(LandaRialication.Id, device);
                // Groups are fetched again because Devices is a flattened list and no longer
                // records which group each device belongs to.
                var firstDeviceGroup = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);
                List<DeviceGroup> deviceGroups = firstDeviceGroup.ResultList.Where(dg => dg.Devices.Any(d => d.UUID == device.UUID)).ToList();

                string link = Container.Link ?? null;
                List<DeviceGroupLink> dgLinks = new List<DeviceGroupLink>();
                // The container's own group links win; the stored global list is used only when
                // the container has none.
                if(Container.LinksByDeviceGroup != null && Container.LinksByDeviceGroup.Count > 0)
                {
                    dgLinks = Container.LinksByDeviceGroup;
                }
                else
                {
                    IKeyValueStoreService keyValueStoreService = XLabs.Ioc.Resolver.Resolve<IKeyValueStoreService>();
                    List<DeviceGroupLink> globalDgLinks = (List<DeviceGroupLink>)keyValueStoreService.LoadObject(DefaultSettings.GlobalLinksByDeviceGroup);
                    if (globalDgLinks != null && globalDgLinks.Count > 0)
                    {
                        dgLinks = globalDgLinks;
                    }
                }
                
                // The first link entry, in list order, whose group contains the device wins,
                // whichever of the device's groups comes first.
                foreach(DeviceGroupLink dgLink in dgLinks)
                {
                    if (deviceGroups.Any(dg => dgLink.DeviceGroupId == dg.Id.ToString()))
                    {
                        link = dgLink.Link;
                        break;
                    }
                }

                if (!String.IsNullOrEmpty(link))
                {
                    await NavigationFunc.Invoke(link);
                }
            }
        }

        private void PrepareMapDataForLiveLocation()
        {
            // A reload replaces the running stream and its status refresh.
            StopStreaming();
            // A new client is created on every start, so a stopped client is never reused.
            CreateNewReportingClientInstance();
            // A local copy ensures the background task keeps using this client even if a later
            // reload replaces ReportingClient.
            var reportingClient = ReportingClient;
            // Stops the status poll of the previous start before a new token source is made.
            deviceStatusCancellationToken.Cancel();
            deviceStatusCancellationToken = new System.Threading.CancellationTokenSource();
            // Captured here so the poll begun by this start stops when a later start or
            // OnDisappearing cancels its source.
            var statusToken = deviceStatusCancellationToken.Token;

            // StopStreaming later removes this handler from whichever client ReportingClient holds
            // at that time.
            reportingClient.MessageReceived += ProcessNewMessage;

            // Fetching devices and starting the stream run on a thread-pool task, so this method
            // returns at once.
            Task.Run(async () =>
            {   
                List<string> uuids = new List<string>();

                uuids = await PrepareDeviceUUIDsOfInterest();

                // The order is latitude, then longitude, then the name feature unless its id is 0,
                // then popup features, then pin status features. Duplicate ids are kept.
                List<int> featureIds = new List<int>();
                featureIds.Add(Container.DevicePopup.LocationFeatures.Latitude);
                featureIds.Add(Container.DevicePopup.LocationFeatures.Longitude);
                if(Container.DevicePopup.DataFeatures.FeatureDeviceName != 0)
                {
                    featureIds.Add(Container.DevicePopup.DataFeatures.FeatureDeviceName);
                }
                featureIds.AddRange(Container.DevicePopup.DataFeatures.FeatureList.Select(f => f.FeatureValue));
                if(Container.DevicePopup.PinStatusFeatures != null)
                {
                    featureIds.AddRange(Container.DevicePopup.PinStatusFeatures.PinStatusFeatureList.Select(fp => fp.FeatureValue));
                }
                

                ReportingClientConfig config = new ReportingClientConfig()
                {
                    DeviceUUIDs = uuids,
                    FeatureIds = featureIds,
                    DatasourceUUID = Container.DatasourceUUID,
                    CustomerUUID = Container.CustomerUUID
                };

                // A validation failure is shown to the user but does not stop the code below,
                // which still starts the stream if devices are present.
                try
                {
                    await reportingClient.ValidateReportingClientConfig(config);
                }
                catch (Exception ex)
                {
                    await ErrorMessageService.ShowErrorMessage(ex);
                }

                // With no devices, neither the status poll nor the stream starts, although the
                // message handler is already attached.
                if (config.DeviceUUIDs != null && config.DeviceUUIDs.Count > 0)
                {
                    // The status of the streamed devices colours their pins.
                    if (Container.DevicePopup.PinStatusFeatures != null)
                    {
                        // Discarded rather than awaited, so the poll runs alongside the stream for
                        // as long as statusToken is not cancelled.
                        _ = RefreshDeviceStatus(uuids, statusToken);
                    }
                    // Errors from starting the stream are swallowed, leaving the map without live
                    // data.
                    try
                    {
                        await reportingClient.SetConfigAndStartDataStream(config);
                    }
                    catch(Exception ex)
                    {

                    }
                }

            });
        }

        /// <summary>
        /// Fetches the device status every DeviceStatusRefreshRate seconds and redraws the pins of
        /// the last message with it, until the token is cancelled or a request fails, as the
        /// stream ends.
        /// </summary>
        private async Task RefreshDeviceStatus(List<string> uuids, System.Threading.CancellationToken token)
        {
            // The payload is built once for this start's UUIDs and reused by every poll.
            var payload = XLabs.Ioc.Resolver.Resolve<ReportingRequestPayloadBuilder>().BuildDeviceStatusRequestPayload(uuids);
            try
            {
                while (!token.IsCancellationRequested)
                {
                    DeviceStatusResponse = await NorsaLixClient.PerformReportingRequestPost<DeviceStatusResponse>(DefaultSettings.DeviceStatusUrl, payload);
                    // Checking the token again skips a redraw when cancellation came while the
                    // request was in flight.
                    if (lastReportingMessage != null && !token.IsCancellationRequested)
                    {
                        ProcessNewMessage(this, lastReportingMessage);
                    }
                    // Task.Delay throws when the token is cancelled, and the catch below ends the
                    // loop. A refresh rate of 0 polls without pause.
                    await Task.Delay(TimeSpan.FromSeconds(Container.DevicePopup.PinStatusFeatures.DeviceStatusRefreshRate), token);
                }
            }
            catch (Exception)
            {
            }
        }

        private void CreateNewReportingClientInstance()
        {
            ReportingClient = new ReportingClientSSE(LandaRialication);
        }

        /// <summary>
        /// Picks the devices to stream: the selector's UUIDs when a config is present, else the
        /// single stored placeholder UUID when only the selected device is shown, else every device
        /// of every group. Devices is refreshed first in all three cases.
        /// </summary>
        private async Task<List<string>> PrepareDeviceUUIDsOfInterest()
        {
            var firstDeviceGroup = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);
            // A device that belongs to two groups appears twice here and in the returned UUID
            // list.
            Devices = firstDeviceGroup.ResultList.SelectMany(g => g.Devices).ToList();

            if (DeviceMapReportingConfiguration != null)
            {
                return DeviceMapReportingConfiguration.DeviceUUIDs;
            }
            else if (Container.DisplaySelectedDeviceOnly)
            {
                IKeyValueStoreService keyValueStoreService = XLabs.Ioc.Resolver.Resolve<IKeyValueStoreService>();
                var placeholderDeviceUUID = keyValueStoreService.Load(DefaultSettings.UrlPlaceholderDeviceUUID);
                return new List<string>()
                {
                    placeholderDeviceUUID
                };
            }
            
            return Devices.Select(d => d.UUID).ToList();
        }

        private DeviceDto GetDeviceById(string id)
        {
            // Returns the first device with this UUID and skips null entries.
            return Devices.FirstOrDefault(x => x != null && x.UUID.Equals(id));
        }

        /// <summary>
        /// Merges one message into a copy of the current pins, attaches status colours and flags,
        /// then assigns the result to the map. It runs from stream callbacks and from the status
        /// poll.
        /// </summary>
        public void ProcessNewMessage(Object sender, ReportingMessageBase message)
        {
            // Stored first so the status poll can replay this message with fresh status.
            lastReportingMessage = message;

            var reportingMessage = JsonConvert.DeserializeObject<DevicesLiveLocation>(message.jsonRawData);

            // Devices absent from this message keep their previous pin.
            Dictionary<string, MapReportingPOI> pois = new Dictionary<string, MapReportingPOI>(Map.POIs);

            List<string> devUUIDList = new List<string>();
            List<PinColorHelper> pinColors = new List<PinColorHelper>();

            // Each key is a device UUID, mapped to that device's feature values.
            foreach (var iter in reportingMessage.deviceFeatures)
            {
                // A fresh POI replaces the old one, so a field missing from this message, such as
                // the name, becomes empty rather than keeping its previous value.
                MapReportingPOI roamPoi = new MapReportingPOI();
                roamPoi.Id = iter.Key;

                DeviceDto device = GetDeviceById(iter.Key);
                if (device != null && Container.DevicePopup.ShowDeviceImage)
                {
                    roamPoi.IconUrl = device.Image;
                }
                
                foreach (var feature in iter.Value)
                {
                    if (feature.featureId == Container.DevicePopup.LocationFeatures.Longitude)
                    {
                        // Coordinates are read and parsed with the invariant culture, so "." is the
                        // decimal separator whatever the device locale is.
                        double longitude = double.Parse(Convert.ToString(feature.featureValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        roamPoi.Longitude = longitude;
                    }
                    if (feature.featureId == Container.DevicePopup.LocationFeatures.Latitude)
                    {
                        double latitude = double.Parse(Convert.ToString(feature.featureValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        roamPoi.Latitude = latitude;
                    }
                    if(feature.featureId == Container.DevicePopup.DataFeatures.FeatureDeviceName)
                    {
                        string deviceName = feature.featureValue.ToString();
                        roamPoi.DeviceName = deviceName;
                    }
                }

                // Popup features follow the FeatureList order, and features missing from the
                // message are left out.
                List<MapPOIFeatureValue> featureValueList = new List<MapPOIFeatureValue>();
                if (Container.DevicePopup.DataFeatures.FeatureList != null)
                {
                    foreach (var fle in Container.DevicePopup.DataFeatures.FeatureList)
                    {
                        // Takes the first value that carries this feature id.
                        var iterFeature = iter.Value.FirstOrDefault(f => f.featureId.Equals(fle.FeatureValue));
                    
                        if (iterFeature != null)
                        {
                            MapPOIFeatureValue mapFV = new MapPOIFeatureValue();
                            mapFV.FeaturePrefix = fle.FeaturePrefix;
                            mapFV.FeaturePostfix = fle.FeaturePostfix;         
                                
                            // A ValueDecimalPlaces of -1 means the raw value is shown unrounded.
                            // Otherwise numeric values are rounded half away from zero, so 2.5
                            // with 0 places shows "3". Values that do not parse are shown as
                            // received. They are read with the invariant culture, as the
                            // coordinates are.
                            if(fle.ValueDecimalPlaces != -1)
                            {
                                double d;
                                if(double.TryParse(Convert.ToString(iterFeature.featureValue, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                                {
                                    // Parsing uses the invariant culture, but this ToString uses
                                    // the current culture. So 1234.567 with 2 places shows
                                    // "1234.57" or "1234,57" depending on the device locale.
                                    mapFV.FeatureValue = Math.Round(d, fle.ValueDecimalPlaces, MidpointRounding.AwayFromZero).ToString();
                                }
                                else
                                {
                                    mapFV.FeatureValue = iterFeature.featureValue.ToString();
                                }
                            }
                            else
                            {
                                mapFV.FeatureValue = iterFeature.featureValue.ToString();
                            }

                            featureValueList.Add(mapFV);
                        }
                    }
                }

                // Each ColorStatus whose PinStatus equals the feature value, ignoring case, adds a
                // colour candidate. For example, the value "ONLINE" matches the status "online".
                if(Container.DevicePopup.PinStatusFeatures != null && Container.DevicePopup.PinStatusFeatures.PinStatusFeatureList.Count > 0)
                {
                    foreach (var featureListEntry in Container.DevicePopup.PinStatusFeatures.PinStatusFeatureList)
                    {
                        var iterFeature = iter.Value.FirstOrDefault(x => x.featureId == featureListEntry.FeatureValue);

                        if (iterFeature != null && iterFeature.featureId.Equals(featureListEntry.FeatureValue))
                        {
                            foreach(ColorStatus colorStat in featureListEntry.ColorStatusList)
                            {
                                if (iterFeature.featureValue.ToString().ToLower().Equals(colorStat.PinStatus.ToLower()))
                                {
                                    pinColors.Add(new PinColorHelper()
                                    {
                                        FeatureID = iterFeature.featureId,
                                        DeviceUUID = iter.Key,
                                        PinStatus = colorStat.PinStatus,
                                        PinColor = colorStat.PinColor,
                                        Priority = colorStat.Priority
                                    });
                                }
                            }
                        }
                    }
                }

                // FeatureList stays unset when no popup feature was found in the message.
                if (featureValueList.Count > 0)
                {
                    roamPoi.FeatureList = featureValueList;
                }

                if (pois.ContainsKey(roamPoi.Id))
                {
                    pois[roamPoi.Id] = roamPoi;
                }
                else
                {
                    pois.Add(roamPoi.Id, roamPoi);
                }

                devUUIDList.Add(iter.Key);
            }

            // Stays empty without a status response, so the status fields of the pins are not
            // touched below.
            List<MapPOIStatusValue> pinColorList = new List<MapPOIStatusValue>();
            string offlineColor = @"";
            if (Container.DevicePopup.PinStatusFeatures != null && DeviceStatusResponse != null && DeviceStatusResponse.DeviceStatuses != null)
            {
                // Left-joins each reported device status to that device's colour candidates and
                // keeps the candidate with the lowest Priority for each device. It then left-joins
                // the status feature by id. For example, red with priority 2 and green with
                // priority 1 yield green. A device with no candidate gets an empty colour and
                // priority -1. Only devices in the status response get an entry.
                pinColorList = (from deviceStat in DeviceStatusResponse.DeviceStatuses
                             join color in pinColors on deviceStat.deviceUid equals color.DeviceUUID into j
                             from subcolor in j.DefaultIfEmpty()
                             select new
                             {
                                 deviceUid = deviceStat.deviceUid,
                                 status = deviceStat.status,
                                 connectivity = deviceStat.connectivity,
                                 FeatureID = subcolor?.FeatureID,
                                 PinColor = subcolor?.PinColor,
                                 PinStatus = subcolor?.PinStatus,
                                 Priority = subcolor?.Priority
                             } into x
                             group x by x.deviceUid into x
                             let y = x.OrderBy(p => p.Priority)
                             select y.First()
                             into qg
                             join psf in Container.DevicePopup.PinStatusFeatures.PinStatusFeatureList on qg.FeatureID equals (int?)psf.FeatureValue
                             into x
                             from y in x.DefaultIfEmpty()
                             select new MapPOIStatusValue()
                             {
                                 DeviceUid = qg.deviceUid,
                                 DeviceStatus = qg.status,
                                 FeaturePrefix = y != null ? y.FeaturePrefix : "",
                                 FeaturePostfix = y != null ? y.FeaturePostfix : "",
                                 FeatureValue = y != null ? y.FeatureValue.ToString() : "",
                                 PinColor = qg.PinColor != null ? qg.PinColor : string.Empty,
                                 PinFeatureValue = qg.PinStatus != null ? qg.PinStatus : string.Empty,
                                 DeviceStatusLabel = Container.DevicePopup.PinStatusFeatures.DeviceStatusLabel,
                                 Priority = qg.Priority != null ? (int)qg.Priority : -1
                             }).ToList();
                // Applied to every pin below, while it stays empty when there is no status data.
                offlineColor = Container.DevicePopup.PinStatusFeatures.OfflineColor;
            }

            // A pin counts as moved when it is new or when either coordinate changed. For example,
            // latitude 52.1 becoming 52.2 sets isUpdatedPosition, and identical coordinates clear
            // it.
            if (Map.POIs != null)
            {
                foreach (var key in pois.Keys)
                {
                    if ((Map.POIs.Keys.Contains(key) && ((Map.POIs[key].Latitude != pois[key].Latitude) || (Map.POIs[key].Longitude != pois[key].Longitude)))
                        || !Map.POIs.Keys.Contains(key))
                    {
                        pois[key].isUpdatedPosition = true;
                    }
                    else
                    {
                        pois[key].isUpdatedPosition = false;
                    }

                    pois[key].PinOfflineColor = offlineColor;

                    // Status fields are set only when the join produced entries; otherwise the new
                    // POI's defaults stay.
                    if(pinColorList.Count > 0)
                    {
                        pois[key].ShowStatusInPopup = Container.DevicePopup.PinStatusFeatures.ShowStatusInPopup;
                        if (pinColorList.Any(x => x.DeviceUid == key))
                        {
                            pois[key].StatusFeatureList = pinColorList.Where(x => x.DeviceUid == key).ToList();
                            pois[key].isUpdatedStatus = true;
                        }else
                        {
                            pois[key].isUpdatedStatus = false;
                        }
                    }
                }
            }

            // A new dictionary is assigned, rather than the old one edited, so the map receives
            // the whole updated set through its setter.
            Map.POIs = pois;
        }

        private async Task MoveToUserPosition()
        {
            // get user location
            var userPoi = await GeoLocationService.GetUserPosition();
            // When no position is found, the map keeps its current view.
            if (userPoi != null)
            {
                Position position = new Position(userPoi.Latitude, userPoi.Longitude);
                // InitialRadius is taken in metres around the centre.
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(Container.InitialRadius)));
            }
        }

        private void MoveToInitialPosition()
        {
            Position position = new Position(Container.InitialPosition.Latitude, Container.InitialPosition.Longitude);
            Map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(Container.InitialRadius)));
        }

        /// <summary>
        /// Binds to the selector and takes its current configuration before starting the stream, so
        /// the first start already uses the selector's devices.
        /// </summary>
        public void OnAppearing()
        {
            if(!string.IsNullOrWhiteSpace(Container.DeviceSelectorContainerId))
            {
                ReportingMessenger.BindRenderer(Container.DeviceSelectorContainerId, this);
                DeviceMapReportingConfiguration = ReportingMessenger.GetConfig(Container.DeviceSelectorContainerId) as DeviceMapReportingConfiguration;
            }
            
            try
            {
                // The stream starts only when InitialPositionNotDefault() returns false. Errors
                // from starting are swallowed.
                if (!Container.InitialPositionNotDefault())
                {
                    PrepareMapData();
                }
            }
            catch (Exception ex)
            {

            }            
        }

        /// <summary>
        /// Unbinds from the selector, cancels the status poll, then stops the stream and detaches
        /// the handler.
        /// </summary>
        public void OnDisappearing()
        {
            if (!string.IsNullOrWhiteSpace(Container.DeviceSelectorContainerId))
            {
                ReportingMessenger.UnbindRenderer(Container.DeviceSelectorContainerId, Container.Id);
            }
            deviceStatusCancellationToken.Cancel();
            StopStreaming();
        }

        /// <summary>
        /// Detaching the handler keeps a stopped client from redrawing pins after a new client has
        /// been created. Errors from stopping are swallowed.
        /// </summary>
        public void StopStreaming()
        {
            if (ReportingClient != null)
            {                
                try
                {
                    ReportingClient.StopDataStream();
                    ReportingClient.MessageReceived -= ProcessNewMessage;
                }
                catch (Exception ex)
                {

                }
            }
        }
    }
}
