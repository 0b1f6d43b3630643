/*
 * Builds a tabbed configuration panel for generic reports. It holds up to three tab views
 * (devices, time, geofence) stacked in one content area, plus rotated navigation buttons in a
 * narrow side column when more than one tab is enabled. The constructor resolves services, then on
 * the main thread builds the layout, fetches device groups, initializes the tabs and sends a first
 * GenericReportingConfig to the controller with a false flag. Later changes go through
 * OnConfigChanged, which rebuilds the config from the tabs' current state and sends it with true.
 * A counted activity overlay covers the content during this async work. GeofenceListEntry is one
 * label-and-switch row that reports its toggles back to a GeofenceTabView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    /// <summary>
    /// As an IDataAware view, ReloadDataAsync does work only when forced, and the stream and filter
    /// members here ignore their input.
    /// </summary>
    public class GenericReportingConfigView : BaseView, IDataAware
    {
        /// <summary>
        /// Number of ToggleActivityIndicator(true) calls not yet matched by a false call; the
        /// overlay stays shown while this is above zero.
        /// </summary>
        private int ActivityCounter { get; set; }
        private ILocaService Loca { get; set; }
        public IGenericReportOptionsService GenericReportOptionsService { get; private set; }
        private List<DTOs.MapPOI> CachedPOIs { get; set; } = new List<DTOs.MapPOI>();
        /// <summary>
        /// Emptied by ClearLatestPOIs.
        /// </summary>
        private List<DTOs.MapPOI> CachedLatestPOIs { get; set; } = new List<DTOs.MapPOI>();
        private List<DTOs.MapRoute> CachedRoutes { get; set; } = new List<DTOs.MapRoute>();
        public Services.ITMatixClient NorsaLixClient { get; private set; }
        public MapView MapView { get; set; }
        /// <summary>
        /// Buttons are rotated 90 degrees, so NAVIGATION_WIDTH becomes each button's vertical
        /// extent, which is why BuildNavigation steps each later button down by this amount.
        /// </summary>
        private const int NAVIGATION_WIDTH = 110;
        private const int NAVIGATION_HEIGHT = 40;
        public GenericReportingContainer Container { get; private set; }
        /// <summary>
        /// Snapshot of DeviceView.SelectedDevices taken while the layout is built, and only when
        /// the device tab is enabled; BuildConfig uses it in place of SelectedDevices whenever it
        /// is non-null.
        /// </summary>
        private List<NorsaLix.BaseKit.DTOs.DeviceDto> _choosenDevices;
        public DeviceTabView DeviceView { get; set; }
        public TimeTabView TimeTabView { get; set; }
        public View GeofenceView { get; set; }
        /// <summary>
        /// Set only when a MapView is passed in; its one effect here is the default background
        /// color.
        /// </summary>
        public bool IsInsideMapView { get; set; }
        public DTOs.LandaRialication LandaRialication { get; set; }
        /// <summary>
        /// Null until RefreshDeviceGroups finishes, an empty list after a failed fetch, and cut
        /// down to the allowed groups when the container names any.
        /// </summary>
        public List<DTOs.DeviceGroup> DeviceGroups { get; private set; }
        protected RelativeLayout ActivityIndicatorContainer { get; set; }
        protected ActivityIndicator ActivityIndicator { get; set; }
        private GenericReportingConfigController Controller { get; set; }

        /// <summary>
        /// No map view is passed, so IsInsideMapView stays false.
        /// </summary>
        public GenericReportingConfigView(GenericReportingContainer container, DTOs.LandaRialication landaRia) : this(container, null, landaRia)
        {
        }

        /// <summary>
        /// Services are resolved at once, but the layout, the tab views and the first data load run
        /// in a main-thread callback. Until it has run, DeviceView, TimeTabView, GeofenceView and
        /// the activity controls may still be null.
        /// </summary>
        public GenericReportingConfigView(GenericReportingContainer container, MapView mapView, DTOs.LandaRialication landaRia)
        {
            Controller = XLabs.Ioc.Resolver.Resolve<GenericReportingConfigController>();
            if(mapView != null)
            {
                IsInsideMapView = true;
            }
            LandaRialication = landaRia;
            Loca = XLabs.Ioc.Resolver.Resolve<ILocaService>();
            Container = container;
            MapView = mapView;
            GenericReportOptionsService = XLabs.Ioc.Resolver.Resolve<IGenericReportOptionsService>();
            NorsaLixClient = XLabs.Ioc.Resolver.Resolve<Services.ITMatixClient>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // One row; column 0 takes the navigation buttons and column 1 the tab content.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // With several tabs a narrow first column holds the rotated navigation buttons.
                // With a single tab, the first column stays empty and takes no width.
                if (GetTabCount() > 1)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                }
                else
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 0 });
                }
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var contentLayout = new RelativeLayout
                {
                    Padding = new Thickness(0)
                };


                // With more than one tab, every tab view is 20 units shorter than the content
                // area; for a parent height of 600 each tab gets 580.
                double yModifier = 0;

                int tabCount = 0;
                if (Container.DeviceTabEnabled)
                {
                    tabCount++;
                }
                if (Container.TimeTabEnabled)
                {
                    tabCount++;
                }
                if (Container.GeofenceTabEnabled)
                {
                    tabCount++;
                }
                if (tabCount > 1)
                {
                    yModifier = -20;
                }
                // All three tab views are created even when disabled, so these properties are
                // non-null from here on. Disabled tabs are hidden and never added to the layout.
                DeviceView = new DeviceTabView(this, container.GenericReportingDeviceContainer);
                TimeTabView = new TimeTabView(this, container.GenericReportingTimeContainer);
                GeofenceView = new GeofenceTabView(this);

                // Only the first enabled tab, in the order device, time, geofence, starts visible.
                // With the device tab off and the other two on, the time tab shows and the
                // geofence tab is hidden.
                bool first = true;
                if (Container.DeviceTabEnabled)
                {
                    DeviceView.IsVisible = true;
                    _choosenDevices = DeviceView.SelectedDevices;
                    // Each enabled tab fills the whole content area from the origin, so the tabs
                    // overlap and visibility alone decides which one shows.
                    contentLayout.Children.Add(DeviceView, Xamarin.Forms.Constraint.Constant(0), Xamarin.Forms.Constraint.Constant(0),
                       Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                       {
                           return parent.Width;
                       }),
                        Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Height + yModifier;
                        }));
                    first = false;
                }
                else
                {
                    DeviceView.IsVisible = false;
                }

                if (Container.TimeTabEnabled)
                {
                    TimeTabView.IsVisible = (first);
                    contentLayout.Children.Add(TimeTabView, Xamarin.Forms.Constraint.Constant(0), Xamarin.Forms.Constraint.Constant(0),
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.Width;
                      }),
                       Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                       {
                           return parent.Height + yModifier;
                       }));
                    first = false;
                }
                else
                {
                    TimeTabView.IsVisible = false;
                }

                if (Container.GeofenceTabEnabled)
                {
                    GeofenceView.IsVisible = (first);
                    contentLayout.Children.Add(GeofenceView, Xamarin.Forms.Constraint.Constant(0), Xamarin.Forms.Constraint.Constant(0),
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.Width;
                      }),
                       Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                       {
                           return parent.Height + yModifier;
                       }));

                    first = false;
                }
                else
                {
                    GeofenceView.IsVisible = false;
                }

                if (tabCount > 1)
                {
                    new StackLayout { Padding = new Thickness(1, 1, 1, 1) }.BackgroundColor = Color.FromHex(DefaultColors.Separator);

                    // The navigation column is filled only when there is more than one tab; with
                    // one tab, column 0 has width 0.
                    grid.Children.Add(BuildNavigation(), 0, 0);
                }

                ActivityIndicatorContainer = new RelativeLayout
                {
                    IsVisible = false,
                    BackgroundColor = Color.FromHex(DefaultColors.ActivityIndicatorBackground)
                };

                ActivityIndicator = new ActivityIndicator { IsVisible = false, IsRunning = false, Color = Color.FromHex(DefaultColors.ActivityIndicator) };
                // The indicator is centered by subtracting half of its fixed size from half of the
                // container's size.
                ActivityIndicatorContainer.Children.Add(ActivityIndicator, Constraint.RelativeToParent(parent => (parent.Width / 2) - (DefaultSizes.ActivityIndicator.Width / 2)),
                    Constraint.RelativeToParent(parent => (parent.Height / 2) - (DefaultSizes.ActivityIndicator.Height / 2)), Constraint.Constant(DefaultSizes.ActivityIndicator.Width),
                    Constraint.Constant(DefaultSizes.ActivityIndicator.Width));
                // Added after the tab views, so the overlay is drawn on top of them and spans the
                // full content area.
                contentLayout.Children.Add(ActivityIndicatorContainer, Constraint.Constant(0),
                    Constraint.Constant(0), Constraint.RelativeToParent(parent => (parent.Width)), Constraint.RelativeToParent(parent => (parent.Height)));


                grid.Children.Add(contentLayout, 1, 0);
                Content = grid;


                if (IsInsideMapView)
                {
                    this.BackgroundColor = Color.FromHex(DefaultColors.DefaultBackground);
                }
                // The order matters: groups are fetched before the device tab is initialized, and
                // the time tab data is loaded before BuildConfig reads it. The finally block
                // releases this indicator count even if a step throws.
                ToggleActivityIndicator(true);
                try
                {
                    await RefreshDeviceGroups();

                    if (DeviceView != null)
                    {
                        DeviceView.Init();
                    }
                    if (TimeTabView != null)
                    {
                        await TimeTabView.InitData();
                    }
                    // The first config is sent with false, while later changes through
                    // OnConfigChanged send true.
                    await Controller.ConfigChanged(Container.Id, BuildConfig(), false);
                }
                finally
                {
                    ToggleActivityIndicator(false);
                }



                return;
            });
        }

        /// <summary>
        /// Id-to-group lookup, built in RefreshDeviceGroups only when the container restricts
        /// groups. It is built from the unfiltered list, so ancestors can still be looked up while
        /// groups are being removed.
        /// </summary>
        Dictionary<long, DTOs.DeviceGroup> GroupsDict;
        /// <summary>
        /// Returns true when the group, or any ancestor reached through GroupsDict, is in
        /// validGroups. Each call checks the group and its direct parent, then recurses to the
        /// parent. The counter stops the walk after 20 steps, so a cycle of parent ids ends in
        /// false. Example: with validGroups {1}, group 5 (parent 3) fails the first test, and the
        /// call for group 3 finds its parent 1, so the result is true. A parent id missing from
        /// GroupsDict gives false.
        /// </summary>
        private bool ValidateDeviceGroup(DTOs.DeviceGroup deviceGroup, long[] validGroups, int endlessProtector = 0)
        {
            if (validGroups.Contains(deviceGroup.Id) || (deviceGroup.ParentId.HasValue && validGroups.Contains(deviceGroup.ParentId.Value)))
            {
                return true;
            }
            if (deviceGroup.ParentId.HasValue && endlessProtector < 20 && GroupsDict.ContainsKey(deviceGroup.ParentId.Value))
            {
                return ValidateDeviceGroup(GroupsDict[deviceGroup.ParentId.Value], validGroups, ++endlessProtector);
            }

            return false;
        }

        /// <summary>
        /// Retrieves device groups with devices from norsalix 
        /// </summary>
        private async Task RefreshDeviceGroups()
        {
            var response = await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false);
            if (!response.IsError())
            {
                DeviceGroups = response.ResultList;

                string defaultPlaceholderDb = null;
                // If the container's default devices include the placeholder key, the real device
                // id is loaded from the key-value store under that key, and that device is
                // preselected below.
                if (Container.GenericReportingDeviceContainer.DefaultDevices.Contains(DefaultSettings.DefaultPlaceholderDeviceDbId)) defaultPlaceholderDb = XLabs.Ioc.Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.DefaultPlaceholderDeviceDbId);

                // Groups are filtered only when the container names allowed groups; otherwise
                // every returned group is kept. GroupsDict.Add throws if the response repeats a
                // group id.
                if (Container.GenericReportingDeviceContainer.DeviceGroups.Any())
                {
                    GroupsDict = new Dictionary<long, DTOs.DeviceGroup>();
                    foreach (var group in DeviceGroups)
                    {
                        GroupsDict.Add(group.Id, group);

                    }
                    // The loop runs backwards so removing an entry does not shift the indices
                    // still to be visited.
                    for (int i = DeviceGroups.Count() - 1; i >= 0; i--)
                    {
                        if (!ValidateDeviceGroup(DeviceGroups[i], Container.GenericReportingDeviceContainer.DeviceGroups))
                        {
                            DeviceGroups.Remove(DeviceGroups[i]);
                        }
                    }
                }

                // Makes one object per device id across all groups. When a device appears in a
                // second group, its entry there is replaced by the first-seen instance, so
                // IsSelected changes show up in every group that holds it.
                var deviceDict = new Dictionary<string, DTOs.DeviceDto>();

                foreach (var group in DeviceGroups)
                {
                    for (int i = 0; i < group.Devices.Count; i++)
                    {
                        DTOs.DeviceDto device = group.Devices[i];
                        // The id is compared as a string because DefaultDevices and the stored
                        // placeholder id are matched as strings.
                        string deviceDbId = Convert.ToString(device.Id);
                        if (deviceDict.ContainsKey(deviceDbId))
                        {
                            group.Devices[i] = deviceDict[deviceDbId];
                        }
                        else
                        {
                            deviceDict[deviceDbId] = device;
                        }
                        // Preselects a device when it matches the stored placeholder id or is
                        // listed in the container's defaults.
                        if ((defaultPlaceholderDb != null && deviceDbId == defaultPlaceholderDb) || Container.GenericReportingDeviceContainer.DefaultDevices.Contains(deviceDbId))
                        {
                            device.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                // An empty list instead of null lets SelectedDevices and the device tab run after
                // a failed fetch.
                DeviceGroups = new List<DTOs.DeviceGroup>();
            }
        }
        /// <summary>
        /// Counts overlapping operations: true adds one, and false removes one but never goes below
        /// zero. The overlay is shown when the count rises above zero and hidden when it returns to
        /// zero. Example: true, true gives 2 (shown); false gives 1 (still shown); false gives 0
        /// (hidden). Calls made before the layout exists change nothing, including the count.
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
        /// <summary>
        /// Collects selected devices across all groups, keyed by id, so a device in several groups
        /// appears once. DeviceGroups is set once the fetch ends (empty after an error), so reading
        /// this before then fails.
        /// </summary>
        public List<DTOs.DeviceDto> SelectedDevices {
            get {
                var selectedDevicesDict = new Dictionary<long, DTOs.DeviceDto>();
                foreach (var deviceGroup in DeviceGroups)
                {
                    foreach (var device in deviceGroup.Devices)
                    {
                        if (device.IsSelected)
                        {
                            selectedDevicesDict[device.Id] = device;
                        }
                    }
                }
                return selectedDevicesDict.Values.ToList();
            }
        }
        public string CallbackGroup { get { return ""; } }

        /// <summary>
        /// Reads the time tab's current controls, so it needs the layout callback to have run. Only
        /// routes marked selected are passed on, and null Routes give an empty list.
        /// </summary>
        private GenericReportingConfig BuildConfig()
        {
            var selectedRoutes = new List<SelectableMapRoute>();
            if (TimeTabView.Routes != null)
            {
                foreach (var route in TimeTabView.Routes)
                {
                    if (route.IsSelected)
                    {
                        selectedRoutes.Add(route);
                    }
                }
            }
            var config = new GenericReportingConfig
            {
                Devices = _choosenDevices != null ? _choosenDevices : SelectedDevices,
                FromTimeStamp = TimeTabView.FromTimeStamp,
                UntilTimeStamp = TimeTabView.UntilTimeStamp(),
                GenericReportingTime = Container.GenericReportingTimeContainer,
                IsUpdateLastPosition = TimeTabView.UpdateLastPositionCheckBox.IsToggled,
                LoadByTime = TimeTabView.TimeRadioButton.IsToggled,
                SelectedRoutes = selectedRoutes,
                SelectedTrip = TimeTabView.SelectedTrip,
                ShowTracks = TimeTabView.ShowTracksCheckBox.IsToggled,
            };
            return config;
        }

        /// <summary>
        /// Sends the rebuilt config with true and keeps the indicator shown until the controller
        /// call ends, even if it throws.
        /// </summary>
        public async Task OnConfigChanged()
        {
            ToggleActivityIndicator(true);
            try
            {
                await Controller.ConfigChanged(Container.Id, BuildConfig(), true);
            }
            finally
            {
                ToggleActivityIndicator(false);
            }

        }

        /// <summary>
        /// Buttons are stacked down the column: device at Y+10, time at Y+120, and geofence at
        /// Y+230, or Y+120 when the time tab is off. The X shift of 50 moves the 110-wide button
        /// left so that, once rotated, it sits over the 20-wide column.
        /// </summary>
        private View BuildNavigation()
        {
            var navigationLayout = new RelativeLayout();

            var tabCount = GetTabCount();
            Button navButton;
            if (Container.DeviceTabEnabled)
            {
                navButton = BuildNavigationButton(Loca.Get("DeviceTab"));
                navButton.Command = new Command(() => OnNavigationButtonClicked(DeviceView));
                navigationLayout.Children.Add(navButton,
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.X - 50;
                      }),
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.Y + 10;
                      }),
                      Constraint.Constant(NAVIGATION_WIDTH), Constraint.Constant(NAVIGATION_HEIGHT)
                    );
            }

            if (Container.TimeTabEnabled)
            {
                navButton = BuildNavigationButton(Loca.Get("TimeTab"));
                navButton.Command = new Command(() => OnNavigationButtonClicked(TimeTabView));
                navigationLayout.Children.Add(navButton,
                       Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                       {
                           return parent.X - 50;
                       }),
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.Y + NAVIGATION_WIDTH + 10;
                      }),
                      Constraint.Constant(NAVIGATION_WIDTH), Constraint.Constant(NAVIGATION_HEIGHT)
                   );
            }

            if (Container.GeofenceTabEnabled)
            {
                navButton = BuildNavigationButton(Loca.Get("GeofenceTab"));
                navButton.Command = new Command(() => OnNavigationButtonClicked(GeofenceView));
                navigationLayout.Children.Add(navButton,
                       Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                       {
                           return parent.X - 50;
                       }),
                      Xamarin.Forms.Constraint.RelativeToParent((parent) =>
                      {
                          return parent.Y + NAVIGATION_WIDTH * (Container.TimeTabEnabled ? 2 : 1) + 10;
                      }),
                      Constraint.Constant(NAVIGATION_WIDTH), Constraint.Constant(NAVIGATION_HEIGHT)
                   );
            }

            return navigationLayout;
        }

        /// <summary>
        /// Counts the enabled tabs; the constructor uses it to size column 0.
        /// </summary>
        private int GetTabCount()
        {
            int tabCount = 0;
            if (Container.DeviceTabEnabled)
            {
                tabCount++;
            }
            if (Container.TimeTabEnabled)
            {
                tabCount++;
            }
            if (Container.GeofenceTabEnabled)
            {
                tabCount++;
            }
            return tabCount;
        }

        /// <summary>
        /// The 90-degree rotation makes the label run vertically in the narrow column; the caller's
        /// constraints set the size.
        /// </summary>
        private Button BuildNavigationButton(String label)
        {
            var button = new Button();
            button.BackgroundColor = Color.Orange;
            button.TextColor = Color.Black;
            button.Rotation = 90;
            button.Margin = 2;

            button.Text = label;
            return button;
        }

        /// <summary>
        /// Shows the tab whose reference equals navView and hides the others. A view that matches
        /// none of them hides all three, and the null checks cover tabs not yet created.
        /// </summary>
        public void OnNavigationButtonClicked(View navView)
        {
            if (DeviceView == navView)
            {
                DeviceView.IsVisible = true;
            }
            else if (DeviceView != null)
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

        /// <summary>
        /// Passes a device selection change on to the time tab so it can react; it does nothing
        /// before that tab exists.
        /// </summary>
        public async Task HandleDeviceSelectionChanged()
        {
            if (TimeTabView != null)
            {
                await TimeTabView.HandleDeviceSelectionChanged();
            }
        }

        public void ClearLatestPOIs()
        {
            CachedLatestPOIs.Clear();
        }

        /// <summary>
        /// Does nothing unless force is true. Otherwise it refetches groups and then reloads the
        /// device tab, reinitializes time data, and finally sends a new config through
        /// OnConfigChanged. Groups are refetched only when DeviceView exists.
        /// </summary>
        public async Task ReloadDataAsync(bool force = false)
        {
            if (force)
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
                await OnConfigChanged();

            }
        }

        /// <summary>
        /// Supplies no stream configuration, and ProcessStreamData only yields, leaving the data
        /// passed to it unused.
        /// </summary>
        public StreamDataConfig GetStreamConfig()
        {
            return null;
        }

        public async Task ProcessStreamData(Dictionary<string, List<DTOs.Reporting.FeatureValue>> devicesWithFeatures)
        {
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
    }

    /// <summary>
    /// One fixed-height geofence row: the name label spans the left 90% of the width, and the
    /// switch spans the right 20%, overlapping the label's last tenth.
    /// </summary>
    public class GeofenceListEntry : RelativeLayout
    {
        public GeofenceListEntry(DTOs.MapOptions.Geofence geofence, GeofenceTabView tabView)
        {
            this.HeightRequest = HEIGHT;
            Geofence = geofence;

            var name = new Label
            {
                Text = Geofence.Text,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Children.Add(name, null, null,
                Constraint.RelativeToParent(parent => parent.Width * 0.9),
                Constraint.Constant(HEIGHT));

            // IsToggled is set in the initializer before the Toggled handler is attached, so
            // building the row does not call back into the tab view.
            CheckBox = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsToggled = Geofence.IsSelected
            };

            // Passes the captured geofence and the switch's new state to the tab view on every
            // toggle.
            this.CheckBox.Toggled += (object sender, ToggledEventArgs evArgs) =>
            {
                tabView.OnGeofenceEnabled(geofence, this.CheckBox.IsToggled);
            };

            Children.Add(CheckBox, Constraint.RelativeToParent(parent => parent.Width * 0.8),
                null,
                Constraint.RelativeToParent(parent => parent.Width * 0.2),
                Constraint.Constant(HEIGHT));
        }

        public Switch CheckBox { get; private set; }
        public DTOs.MapOptions.Geofence Geofence { get; private set; }

        /// <summary>
        /// Used for the row's requested height and for the height of both children.
        /// </summary>
        public const int HEIGHT = 40;
    }
}
