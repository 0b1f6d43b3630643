/*
 * Builds a reporting panel in which the user picks devices and a time range, and hands the
 * resulting selection to a shared config controller under the container's id. The constructor
 * resolves its services and then, on the main thread, assembles a relative layout holding the trip
 * filter, a tab bar when more than one tab is enabled, and a spinner overlay. After that it loads
 * device groups and initialises the tab views. BuildConfig turns the selected devices and the trip
 * filter state into a GenericReportingConfig, which OnConfigChanged and ReloadDataAsync push to
 * the controller. A counter in ToggleActivityIndicator keeps the spinner visible while overlapping
 * async work runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.ViewModels;
using NorsaLix.BaseKit.Views.GenericReporting;
using XLabs.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace NorsaLix.BaseKit.Views
{
    public class GenericReportingView : BaseView, IDataAware
    {
        #region Fields

        private const int NAVIGATION_WIDTH = 40;
        /// <summary>
        /// Height of the bottom tab bar. When two or more tabs show, the trip filter is shortened
        /// by this amount and the bar, with its one-unit border, is pinned to the bottom edge.
        /// </summary>
        private const int NAVIGATION_HEIGHT = 40;

        private List<MapPOI> CachedLatestPOIs { get; set; } = new List<MapPOI>();
        private List<MapPOI> CachedPOIs { get; set; } = new List<MapPOI>();
        private List<MapRoute> CachedRoutes { get; set; } = new List<MapRoute>();

        #endregion

        #region Properties

        public IMapOptionsService MapOptionsService { get; private set; }

        /// <summary>
        /// Source of the device groups that RefreshDeviceGroups loads.
        /// </summary>
        public ITMatixClient NorsaLixClient { get; private set;}

        public Func<string, Task> NavigationFunc { get; set; }

        public MapView MapView { get; set; }
        public GenericReportingContainer Container { get; private set; }

        public DeviceTabView DeviceView { get; set; }
        public TimeTabView TimeTabView { get; set; }
        /// <summary>
        /// Holds a TripFilterViewModel when the time tab is enabled and stays null otherwise;
        /// BuildConfig casts it back to read routes, timestamps and the selected trip.
        /// </summary>
        public FilterViewModel TripFilter { get; set; }
        public View GeofenceView { get; set; }
        private ILocaService Loca;

        /// <summary>
        /// True only when a MapView was passed in; in that case the panel gets the default
        /// background colour.
        /// </summary>
        public Boolean IsInsideMapView { get; set; }

        /// <summary>
        /// Its Id chooses which devices RefreshDeviceGroups asks the client for.
        /// </summary>
        public LandaRialication LandaRialication { get; set; }

        /// <summary>
        /// SelectedDevices iterates this list without a null check, so device groups have to be
        /// loaded before that getter or BuildConfig runs.
        /// </summary>
        public List<DeviceGroup> DeviceGroups { get; private set; } //must be set. Not done in constructor for lazy loading and usage of awaits




        protected RelativeLayout ActivityIndicatorContainer { get; set; }
		protected ActivityIndicator ActivityIndicator { get; set; }

		/// <summary>
		/// Number of ToggleActivityIndicator(true) calls still waiting for their matching false;
		/// the overlay stays shown while it is above zero.
		/// </summary>
		private int ActivityCounter { get; set; }

        /// <summary>
        /// Receives every built config together with Container.Id.
        /// </summary>
        private GenericReportingConfigController Controller { get; set; }



        #endregion

        #region Constructor

        /// <summary>
        /// Delegates to the main constructor with no map view, so IsInsideMapView stays false, and
        /// then stores the navigation callback.
        /// </summary>
        public GenericReportingView(GenericReportingContainer container, LandaRialication landaRia, Func<string, Task> navigationFunc) : this(container, null, landaRia)
        {
            this.NavigationFunc = navigationFunc;
        }

        public GenericReportingView(GenericReportingContainer container, MapView mapView, LandaRialication landaRia)
        {

            this.Controller = XLabs.Ioc.Resolver.Resolve<GenericReportingConfigController>();

            if (mapView != null)
            {
                IsInsideMapView = true;
            }

            LandaRialication = landaRia;

            Loca = XLabs.Ioc.Resolver.Resolve<ILocaService>();

			Container = container;
            MapView = mapView;
            MapOptionsService = XLabs.Ioc.Resolver.Resolve<IMapOptionsService>();
            NorsaLixClient = XLabs.Ioc.Resolver.Resolve<ITMatixClient>();

            // Layout and loading are queued to the main thread, so the constructor returns before
            // Content exists. Until then ToggleActivityIndicator does nothing, because the overlay
            // and spinner are still null.
            Device.BeginInvokeOnMainThread(async () =>
            {
                RelativeLayout layout = new RelativeLayout();
                layout.Padding = new Thickness(0);

                var yModifier = 0.0;

                var tabCount = 0;
                if (Container.DeviceTabEnabled) tabCount++;
                if (Container.TimeTabEnabled) tabCount++;
                if (Container.GeofenceTabEnabled) tabCount++;

                // With two or more tabs, the filter loses NAVIGATION_HEIGHT at the bottom. For
                // example, a 600-high parent gives the filter height 560, and the bar starts at y
                // 560.
                if (tabCount > 1)
                {
                    yModifier = -NAVIGATION_HEIGHT;
                }

                if (Container.TimeTabEnabled)
                {
                    // Built from the container's time settings; its Layout fills the panel from
                    // the top edge down to the tab bar, or to the bottom when no bar is shown.
                    TripFilterViewModel tripFilter = new TripFilterViewModel(this, container.GenericReportingTimeContainer);
                    layout.Children.Add(tripFilter.Layout,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height + yModifier; })
                    );
                    TripFilter = tripFilter;
                }

                //Navigation
                if (tabCount > 1)
                {
                    // A one-unit separator strip just above the tab bar. With a 600-high parent it
                    // sits at y 559.
                    StackLayout layBorder = new StackLayout() { Padding = new Thickness(1, 1), BackgroundColor = Color.FromHex(DefaultColors.Separator) };
                    layout.Children.Add(layBorder,
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Height - NAVIGATION_HEIGHT - 1; }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.Constant(1));


                    View navView = BuildNavigation();
                    layout.Children.Add(navView,
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Height - NAVIGATION_HEIGHT; }),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.Constant(NAVIGATION_HEIGHT)
                    );
                }

                // Full-size overlay with the spinner centred in it. It starts hidden and is shown
                // only by ToggleActivityIndicator.
                RelativeLayout container2 = new RelativeLayout();
                container2.IsVisible = false;
                container2.BackgroundColor = Color.FromHex(DefaultColors.ActivityIndicatorBackground);

                ActivityIndicatorContainer = container2;

                ActivityIndicator activityIndicator = new ActivityIndicator();
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator.Color = Color.FromHex(DefaultColors.ActivityIndicator);

                ActivityIndicator = activityIndicator;


                // Centres the spinner by subtracting half the indicator size from half the parent
                // size.
                ActivityIndicatorContainer.Children.Add(ActivityIndicator,
                    Constraint.RelativeToParent((parent) => { return parent.Width / 2 - DefaultSizes.ActivityIndicator.Width / 2; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height / 2 - DefaultSizes.ActivityIndicator.Height / 2; }),
                    Constraint.Constant(DefaultSizes.ActivityIndicator.Width),
                    Constraint.Constant(DefaultSizes.ActivityIndicator.Width)
                );

                // Added last so that it sits above the filter and the tab bar and covers them
                // while visible.
                layout.Children.Add(ActivityIndicatorContainer,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );

                Content = layout;
                if (IsInsideMapView)
                {
                    BackgroundColor = Color.FromHex(DefaultColors.DefaultBackground);
                }

                // Shown before loading starts. The finally block hides it even if a step throws,
                // and the empty catch discards any failure so the panel still appears.
                ToggleActivityIndicator(true);

                try
                {
                    // Device groups are loaded first: DeviceView.Init needs them, and BuildConfig
                    // reads SelectedDevices, which iterates DeviceGroups.
                    await RefreshDeviceGroups();

                    if (DeviceView != null)
                    {
                        //must be done, the initialization process requires the devices
                        DeviceView.Init();
                    }

                    if (TimeTabView != null)
                    {
                        await TimeTabView.InitData();
                    }

                    if (TripFilter != null)
                    {
                        await TripFilter.LoadData();
                    }

                    // Pushes the initial config with false as the third argument, where
                    // OnConfigChanged passes true.
                    await this.Controller.ConfigChanged(Container.Id, this.BuildConfig(), false);
                }
                catch (Exception)
                {
                }finally
                {
                    ToggleActivityIndicator(false);
                }
                
            });
            
        }

        /// <summary>
        /// Loads the device groups for the current LandaRialication and pre-selects the devices
        /// whose id, as a string, appears in the container's default devices. The stored
        /// placeholder device is also selected. If the result is an error, DeviceGroups keeps its
        /// previous value and no selection changes.
        /// </summary>
        private async Task RefreshDeviceGroups()
        {
            ListResponse<DeviceGroup> result = null;
            result = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);

            if (!result.IsError())
            {
                DeviceGroups = result.ResultList;
                string placeholderDevice = null;
                // When the defaults contain the placeholder key, the value stored under that key
                // names one more device. For example, defaults of "12" plus the placeholder key,
                // with "7" stored, select devices 12 and 7.
                if (Container.GenericReportingDeviceContainer.DefaultDevices.Contains(DefaultSettings.DefaultPlaceholderDeviceDbId))
                {
                    placeholderDevice = XLabs.Ioc.Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.DefaultPlaceholderDeviceDbId);
                }
                foreach (var deviceGroup in DeviceGroups)
                {
                    foreach (var device in deviceGroup.Devices)
                    {
                        // Ids are compared as strings, because both the defaults and the stored
                        // placeholder value are strings.
                        var deviceId = Convert.ToString(device.Id);
                        if( (placeholderDevice != null && deviceId == placeholderDevice) || Container.GenericReportingDeviceContainer.DefaultDevices.Contains(deviceId))
                        {
                            device.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counted: each true adds one and each false removes one, never going below zero. The
        /// overlay appears while the count is positive and hides when it returns to zero. For
        /// example, true, true, false leaves it shown with a count of 1, and a further false hides
        /// it. Calls made before the layout exists are not counted at all.
        /// </summary>
        public void ToggleActivityIndicator(bool value)
        {
            if (ActivityIndicatorContainer != null && ActivityIndicator != null)
            {
                if (value)
                {
                    ActivityCounter++;
                }
                else if (ActivityCounter > 0)
                {
                    ActivityCounter--;
                }

                if (ActivityCounter > 0 && !ActivityIndicatorContainer.IsVisible)
                {
                    ActivityIndicatorContainer.IsVisible = true;
                    ActivityIndicator.IsVisible = true;
                    ActivityIndicator.IsRunning = true;
                }
                else if (ActivityCounter <= 0 && ActivityIndicatorContainer.IsVisible)
                {
                    ActivityIndicatorContainer.IsVisible = false;
                    ActivityIndicator.IsVisible = false;
                    ActivityIndicator.IsRunning = false;
                    ActivityCounter = 0;

                }
            }
        }


        //evaluates every time, should be fast
        public List<DeviceDto> SelectedDevices
        {
            // A selected group contributes all of its devices, while an unselected group
            // contributes only the devices flagged IsSelected. The HashSet keeps the first
            // occurrence of each id, so a device listed in two groups appears once, in group
            // order.
            get
            {
                HashSet<long> checkedDevices = new HashSet<long>();
                List<DeviceDto> devices = new List<DeviceDto>();
                foreach (DeviceGroup deviceGroup in DeviceGroups)
                {
                    if (deviceGroup.IsSelected)
                    {
                        foreach (var device in deviceGroup.Devices)
                        {
                            if (!checkedDevices.Contains(device.Id))
                            {
                                devices.Add(device);
                                checkedDevices.Add(device.Id);
                            }
                        }

                    }
                    else
                    {
                        foreach (var device in deviceGroup.Devices)
                        {
                            if (device.IsSelected)
                            {
                                if (!checkedDevices.Contains(device.Id))
                                {
                                    devices.Add(device);
                                    checkedDevices.Add(device.Id);
                                }
                            }
                        }
                    }
                }

                return devices;
            }
        }

        public string CallbackGroup //for use with the ERP SDK
        {
            get
            {
                return "";
            }
        }

        #endregion

        #region Link GeofenceView and TripView

        /// <summary>
        /// Collects the trip-filter routes flagged IsSelected, along with the filter's time range
        /// and selected trip. IsUpdateLastPosition, LoadByTime and ShowTracks are false in both
        /// branches.
        /// </summary>
        private GenericReportingConfig BuildConfig()
        {
            List<SelectableMapRoute> selectedRoutes = new List<SelectableMapRoute>();
            // The cast yields null if TripFilter is not a TripFilterViewModel, which also holds
            // when the time tab is disabled; the config then carries no trip or time range.
            TripFilterViewModel tripViewModel = TripFilter as TripFilterViewModel;
            if (tripViewModel == null)
            {
                return new GenericReportingConfig()
                {
                    Devices = SelectedDevices,
                    GenericReportingTime = this.Container.GenericReportingTimeContainer,
                    IsUpdateLastPosition = false,
                    LoadByTime = false,
                    SelectedRoutes = selectedRoutes,
                    ShowTracks = false
                };
            }
            foreach (var route in tripViewModel.Routes)
            {
                if(route.IsSelected)
                {
                    selectedRoutes.Add(route);
                }
            }

            var config = new GenericReportingConfig()
            {
                Devices = SelectedDevices,
                FromTimeStamp = tripViewModel.FromTimeStamp,
                UntilTimeStamp = tripViewModel.UntilTimeStamp,
                GenericReportingTime = this.Container.GenericReportingTimeContainer,
                IsUpdateLastPosition = false,
                LoadByTime = false,
                SelectedRoutes = selectedRoutes,
                SelectedTrip = tripViewModel.SelectedTrip,
                ShowTracks = false
            };

            return config;
        }

        /// <summary>
        /// Rebuilds the config from the current selections and pushes it. The spinner count is
        /// raised around the call, and any exception is discarded, so callers never see a failure.
        /// </summary>
        public async Task OnConfigChanged()
        {
            this.ToggleActivityIndicator(true);
            try
            {
                var config = this.BuildConfig();
                await Controller.ConfigChanged(Container.Id, config, true);
            }
            catch (Exception)
            {
            }finally
            {
                this.ToggleActivityIndicator(false);
            }
        }


        #endregion

        #region Navigation
        /// <summary>
        /// Splits the width evenly among the enabled tabs, in the fixed order device, time,
        /// geofence. With all three enabled and a width of 300, the buttons sit at x 0, 100 and
        /// 200, each 100 wide; with only time and geofence, they sit at 0 and 150. It is built only
        /// when two or more tabs are enabled, so btnCount is never zero here.
        /// </summary>
        View BuildNavigation()
        {
            RelativeLayout layout = new RelativeLayout();
            var btnCount = this.GetTabCount();

            
            if (Container.DeviceTabEnabled)
            {
                Button btnDevice = BuildNavigationButton(Loca.Get("DeviceTab"));
                // The lambda reads DeviceView when the button is clicked, so a view assigned after
                // the bar was built is still found.
                btnDevice.Command = new Command(() => OnNavigationButtonClicked(DeviceView));
                layout.Children.Add(btnDevice,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width / btnCount; }),
                    Constraint.Constant(NAVIGATION_HEIGHT)
                );
            }

            if (Container.TimeTabEnabled)
            {
                Button btnTime = BuildNavigationButton(Loca.Get("TimeTab"));
                btnTime.Command = new Command(() => OnNavigationButtonClicked(TimeTabView));

                // The time button takes the second slot only when the device tab occupies the
                // first.
                int offset = 0;
                if (Container.DeviceTabEnabled)
                {
                    offset = 1;
                }

                layout.Children.Add(btnTime,
                    Constraint.RelativeToParent((parent) => { return parent.Width / btnCount * offset; }),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width / btnCount; }),
                    Constraint.Constant(NAVIGATION_HEIGHT)
                );
            }

            if (Container.GeofenceTabEnabled)
            {
                Button btnMap = BuildNavigationButton(Loca.Get("GeofenceTab"));
                btnMap.Command = new Command(() => OnNavigationButtonClicked(GeofenceView));
                // The geofence button always takes the last slot, at x equal to width / btnCount *
                // (btnCount - 1).
                layout.Children.Add(btnMap,
                    Constraint.RelativeToParent((parent) => { return parent.Width / btnCount * (btnCount - 1); }),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width / btnCount; }),
                    Constraint.Constant(NAVIGATION_HEIGHT)
                );
            }



            return layout;
        }

        private int GetTabCount()
        {
            var btnCount = 0;

            if (Container.DeviceTabEnabled) btnCount++;
            if (Container.TimeTabEnabled) btnCount++;
            if (Container.GeofenceTabEnabled) btnCount++;

            return btnCount;
        }

        Button BuildNavigationButton(String label)
        {
            Button button = new Button();
            button.Text = label;
            return button;

        }

        /// <summary>
        /// Makes navView the only visible one among DeviceView, TimeTabView and GeofenceView,
        /// comparing by reference.
        /// </summary>
        public void OnNavigationButtonClicked(View navView)
        {
            if (DeviceView == navView)
            {
                DeviceView.IsVisible = true;
            }
            else if(DeviceView != null)
            {
                DeviceView.IsVisible = false;
            }

            if (TimeTabView == navView)
            {
                TimeTabView.IsVisible = true;
            }
            else if (TimeTabView != null)
            {
                TimeTabView.IsVisible = false;
            }

            if (GeofenceView == navView)
            {
                GeofenceView.IsVisible = true;
            }
            else if (GeofenceView != null)
            {
                GeofenceView.IsVisible = false;
            }
        }
        #endregion

        /// <summary>
        /// Passes the change on to the time tab when one is assigned; no config is pushed here.
        /// </summary>
        public async Task HandleDeviceSelectionChanged()
		{
            if(TimeTabView != null)
            {
                await TimeTabView.HandleDeviceSelectionChanged();
            }
		}

        public void ClearLatestPOIs()
        {
            CachedLatestPOIs.Clear();
        }

        #region IDataAware
        /// <summary>
        /// Reruns the startup loading sequence, refreshing device groups only when a device view
        /// exists, and then pushes a config through OnConfigChanged. Unlike OnConfigChanged,
        /// failures in the loading steps reach the caller.
        /// </summary>
        public async Task ReloadDataAsync(bool force = false)
        {
            if (DeviceView != null)
            {
                await RefreshDeviceGroups();
                await DeviceView.ReloadDataAsync();
            }

            if (TimeTabView != null)
            {
                await TimeTabView.InitData();
            }

            if(TripFilter != null)
            {
                await TripFilter.LoadData();
            }

            await this.OnConfigChanged();
        }

        public StreamDataConfig GetStreamConfig()
        {
            return null;
        }

        public async Task ProcessStreamData(Dictionary<string, List<DTOs.Reporting.FeatureValue>> devicesWithFeatures)
        {
            // Yields once and leaves the incoming feature values unused.
            await Task.Yield();
        }

        public void CancelReload()
        {
            
        }

        public void SetFilter(string filterId, bool enabled)
        {
            
        }

        public void ResumeReload()
        {
            
        }
        #endregion

    }
}
