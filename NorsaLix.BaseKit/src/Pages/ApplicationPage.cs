/*
 * Hosts one configured application inside the app's navigation. InitPage copies date formats,
 * chart colours and device-group links from UIBase into the key-value store, sets up the
 * background sender, and starts a loop that checks the app version on a timer until OnDisappearing
 * cancels it. InitSecond then asks the InstructionHandler for a start screen and swaps the page
 * Container to it. Menu entries come from the context menu config, split between the main list and
 * the footer by each item's PinToBottom flag. When the server reports a version above
 * LandaRialication.AppVersion, the page shows an alert, saves the new version and reloads the app
 * through the supplied ReloadAppFunc.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Helpers;
using NorsaLix.BaseKit.Utils.Helpers.InstructionHandler;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;
using XLabs.Ioc;
using Newtonsoft.Json;
using System.Threading;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Enums;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Views.Utils;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// The constructor passes the base class the root, main menu, context menu style and elements
    /// of uiBase.UIStructure, so uiBase and its UIStructure must both be non-null.
    /// </summary>
    public class ApplicationPage : ContentUIPage
    {
        private UIBase UIBase { get; set; }
        private ScrollView ScrollView { get; set; }
        private ToolbarItem ToolBarItemBackgroundSenderGlobalSwitch { get; set; }
        /// <summary>
        /// Called with false by LogoutAsync, after this page has been removed from the navigation
        /// stack.
        /// </summary>
        private readonly Func<bool, Task> LogoutFunc;
        /// <summary>
        /// Called by OnButtonReloadAppAsync with the current application, HasBackButton and false,
        /// after this page has been popped.
        /// </summary>
        private readonly Func<LandaRialication, bool, bool, Task> ReloadAppFunc;
        private readonly bool HasBackButton;
        /// <summary>
        /// Copied from UIBase in InitPage. When it is null, the background sender stays stopped and
        /// GetSystemMenu adds no background-sender entries.
        /// </summary>
        private BackgroundSenderConfig BackgroundSenderConfig { get; set; }
        /// <summary>
        /// A new source is created on each InitPage and cancelled in OnDisappearing.
        /// RealoadDataAsyncPeriodically reads it on every pass, so cancelling it ends the
        /// version-check loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }
        /// <summary>
        /// Holds the content stack and the activity indicator. OnCreateUIStructure returns it on
        /// its own or wrapped in ScrollView, depending on HasScrollableElement.
        /// </summary>
        private RelativeLayout ContentWrapper { get; set; }
        private List<DeviceGroup> DeviceGroups { get; set; }
        /// <summary>
        /// True only while HandleNewAppVersion is awaiting its alert. OnOrientationChanged skips
        /// the base handling during that time.
        /// </summary>
        private bool IsNewAppVersionDialogOpen { get; set; }

        /// <summary>
        /// The constructor only stores its arguments. All setup that touches services or the UI
        /// waits until InitPage.
        /// </summary>
        public ApplicationPage(LandaRialication application, UIBase uiBase, Func<bool, Task> logoutFunc,
            Func<LandaRialication, bool, bool, Task> reloadAppFunc, bool hasBackButton,
            List<DeviceGroup> deviceGroups) : base(uiBase.UIStructure.Root, uiBase.UIStructure.MainMenu,
            uiBase.UIStructure.ContextMenuStyle, application, uiBase.DeviceSelection, uiBase.UIStructure.Elements)
        {
            UIBase = uiBase;
            DeviceGroups = deviceGroups;
            LogoutFunc = logoutFunc;
            ReloadAppFunc = reloadAppFunc;
            HasBackButton = hasBackButton;
        }

        public override async Task InitPage()
        {
            await base.InitPage();
            SetPageType(PageTypes.APPLICATIONPAGE);

            NavigationPage.SetHasBackButton(this, HasBackButton);

            // This must be assigned before SetupBackgroundSender runs, because that method reads
            // it and stops the service when it is null.
            BackgroundSenderConfig = UIBase.BackgroundSenderConfig;
            SetupBackgroundSender();

            if (UIBase.UIStructure.Root != null)
            {
                // The root colour is stored as a hex string and parsed with Color.FromHex.
                BackgroundColor = Color.FromHex(UIBase.UIStructure.Root.BackgroundColor);
            }

            // Each of the four blocks below writes its key in both branches. A value saved earlier
            // under the same DefaultSettings key is therefore always overwritten, by the
            // configured value or by a default or null.
            var keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();

            // A null format falls back to DefaultSettings.DateTimeFormat. An empty string is not
            // null, so it is saved as it is.
            if (UIBase.AdditionalConfig.DataFormats.DateTimeFormat != null)
            {
                keyValueStoreService.Save(DefaultSettings.GlobalDateTimeFormat,
                    UIBase.AdditionalConfig.DataFormats.DateTimeFormat);
            }
            else
            {
                keyValueStoreService.Save(DefaultSettings.GlobalDateTimeFormat, DefaultSettings.DateTimeFormat);
            }

            if (UIBase.AdditionalConfig.DataFormats.DateFormat != null)
            {
                keyValueStoreService.Save(DefaultSettings.GlobalDateFormat,
                    UIBase.AdditionalConfig.DataFormats.DateFormat);
            }
            else
            {
                keyValueStoreService.Save(DefaultSettings.GlobalDateFormat, DefaultSettings.DateFormat);
            }

            // A null list and an empty list both store null. For example, a ChartColors list with
            // Count 0 saves null, not an empty collection.
            if (UIBase.AdditionalConfig.ChartColors != null && UIBase.AdditionalConfig.ChartColors.Count > 0)
            {
                keyValueStoreService.SaveObject(DefaultSettings.GlobalChartColors,
                    UIBase.AdditionalConfig.ChartColors);
            }
            else
            {
                keyValueStoreService.SaveObject(DefaultSettings.GlobalChartColors, null);
            }

            // Same rule as ChartColors: a missing or empty LinksByDeviceGroup map is stored as
            // null.
            if (UIBase.AdditionalConfig.LinksByDeviceGroup != null &&
                UIBase.AdditionalConfig.LinksByDeviceGroup.Count > 0)
            {
                keyValueStoreService.SaveObject(DefaultSettings.GlobalLinksByDeviceGroup,
                    UIBase.AdditionalConfig.LinksByDeviceGroup);
            }
            else
            {
                keyValueStoreService.SaveObject(DefaultSettings.GlobalLinksByDeviceGroup, null);
            }

            // The token source must exist before the loop starts, because the loop reads it
            // immediately.
            CancellationTokenSource = new CancellationTokenSource();
            // The loop is queued on the main thread and is not awaited, so InitPage goes on while
            // the loop waits for its first interval.
            Device.BeginInvokeOnMainThread(async () => { await RealoadDataAsyncPeriodically(); });

            // The alert appears only when all of these hold: no device is selected for this
            // application, a NoDeviceMessage is configured, and either there is no DeviceSelection
            // or it has no fallback device UUID.
            if (!ApplicationDataObj.IsDeviceSelected(LandaRialication.Id) &&
                !string.IsNullOrEmpty(UIBase.UIStructure.NoDeviceMessage))
            {
                if (UIBase.DeviceSelection == null ||
                    UIBase.UIStructure != null && string.IsNullOrWhiteSpace(
                        UIBase.DeviceSelection.FallbackDeviceUUID))
                {
                    // The alert is not awaited, so initialisation continues while it is on screen.
                    DisplayAlert(Language.Language.Instance.GetText("ERROR"), UIBase.UIStructure.NoDeviceMessage, "Ok");
                }
            }
            
            if (HasBackButton)
            {
                // An empty title leaves the back button on the next page with no text.
                NavigationPage.SetBackButtonTitle(this, "");
            }
        }

        /// <summary>
        /// The start screen is resolved after the base second-stage init has finished. InitLast
        /// adds nothing beyond the base call.
        /// </summary>
        protected override async Task InitSecond()
        {
            await base.InitSecond();
            await OnStartUp();
        }

        protected override async Task InitLast()
        {
            await base.InitLast();
        }

        /// <summary>
        /// Nothing happens unless both StartUp and StartScreen are configured. A null result from
        /// GetStartScreen keeps the current Container.
        /// </summary>
        private async Task OnStartUp()
        {
            if (UIBase?.Actions?.StartUp != null && UIBase.Actions.StartUp.StartScreen != null)
            {
                ViewContainer viewContainer = await GetStartScreen(UIBase.Actions.StartUp.StartScreen);
                if (viewContainer != null)
                {
                    Container = viewContainer;
                }
            }
        }
        
        /// <summary>
        /// The StartScreen is serialised to JSON and sent as the "ssus" parameter of an "SSUS"
        /// instruction. The response's Data is used as a string id to look up the matching
        /// container in IdToContainerMapping.
        /// </summary>
        private async Task<ViewContainer> GetStartScreen(StartScreen startScreen)
        {
            InstructionHandler instructionHandler = Resolver.Resolve<InstructionHandler>();
            var jsonStartScreen = JsonConvert.SerializeObject(startScreen);
            var instruction = new Instruction<string>()
            {
                Cmd = "SSUS",
                Parameters = new Dictionary<string, string>()
                {
                    { "ssus", jsonStartScreen}
                },
            };

            InstructionResponse instructionResponse = await instructionHandler.Execute<string>(instruction);
            // Null Data means no screen was chosen, so null is returned and OnStartUp keeps the
            // existing container.
            if (instructionResponse.Data != null)
            {
                // return the wrapped startScreen
                return IdToContainerMapping[instructionResponse.Data as string];
            }

            return null;
        }

        /// <summary>
        /// Entries are added only when ShowItem is true and PinToBottom is false.
        /// GetFooterMenuItems adds the same items when PinToBottom is true, so each shown item
        /// appears in exactly one of the two lists.
        /// </summary>
        protected override SfListView GetMenuItems()
        {
            SfListView menu = base.GetMenuItems();
            ContextMenuConfig menuConfig = uiBase.DeviceSelection.ContextMenuConfig;
            // New entries go at the end of the collection the base class already filled, so base
            // entries come first. They appear in the order app info, reload, logout, device
            // selection, position update.
            ObservableCollection<MenuEntry> mainMenu = menu.ItemsSource as ObservableCollection<MenuEntry>;
            // With no ContextMenuConfig, the base list is returned unchanged.
            if (menuConfig != null)
            {
                if (menuConfig.ActionMenu.AppInfo.ShowItem && !menuConfig.ActionMenu.AppInfo.PinToBottom)
                {
                    mainMenu.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("APP_INFO"),
                        entryCommand = new Command(OnButtonAppInfoAsync),
                        entryGroupID = (uint) EntryGroupIDs.Menu,
                        entryGroupString = Language.Language.Instance.GetText("MAIN_MENU")
                    });
                }

                if (menuConfig.ActionMenu.RefreshApp.ShowItem && !menuConfig.ActionMenu.RefreshApp.PinToBottom)
                {
                    mainMenu.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("RELOAD_APP"),
                        entryCommand = new Command(OnButtonReloadAppAsync),
                        entryGroupID = (uint) EntryGroupIDs.Menu,
                        entryGroupString = Language.Language.Instance.GetText("MAIN_MENU")
                    });
                }

                if (menuConfig.ActionMenu.Logout.ShowItem && !menuConfig.ActionMenu.Logout.PinToBottom)
                {
                    mainMenu.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("LOGOUT"),
                        entryCommand = new Command(async () => { await LogoutAsync(); }),
                        entryGroupID = (uint) EntryGroupIDs.System,
                        entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                    });
                }

                if (menuConfig.ActionMenu.DeviceSelection.ShowItem && !menuConfig.ActionMenu.DeviceSelection.PinToBottom)
                {
                    mainMenu.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("DEVICE_SELECTION"),
                        entryCommand = new Command(async () =>
                        {
                            // Each tap builds a new DeviceSelectionPage for this application's id
                            // and the current DeviceSelection, then pushes it.
                            DeviceSelectionPage deviceSelectionPage =
                                new DeviceSelectionPage(LandaRialication.Id, DeviceSelection, null);
                            deviceSelectionPage.InitPage(null);
                            await Navigation.PushAsync(deviceSelectionPage);
                        }),
                        entryGroupID = (uint) EntryGroupIDs.System,
                        entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                    });
                }

                if (menuConfig.ActionMenu.PositionUpdate.ShowItem && !menuConfig.ActionMenu.PositionUpdate.PinToBottom)
                {
                    // The manual position update goes through SendManualPositionUpdate, the same
                    // path as the system-menu entry.
                    mainMenu.Add(new MenuEntry
                    {
                        entryIcon = null,
                        entryName = Language.Language.Instance.GetText("BACKGROUND_SENDER_MANUAL_UPDATE"),
                        entryCommand = new Command(SendManualPositionUpdate),
                        entryGroupID = (uint) EntryGroupIDs.Utils,
                        entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                    });
                }
            }

            return menu;
        }

        protected override StackLayout GetHeaderMenuItems()
        {
            return base.GetHeaderMenuItems();
        }

        /// <summary>
        /// Mirrors GetMenuItems but picks the items whose PinToBottom is true. It appends them to
        /// the base footer collection.
        /// </summary>
        protected override SfListView GetFooterMenuItems()
        {
            SfListView footerMenu = base.GetFooterMenuItems();
            ContextMenuConfig menuConfig = uiBase.DeviceSelection.ContextMenuConfig;
            ObservableCollection<MenuEntry> dataSource = footerMenu.ItemsSource as ObservableCollection<MenuEntry>;
            // With no ContextMenuConfig, the base footer is returned unchanged.
            if (menuConfig != null)
            {
                if (menuConfig.ActionMenu.AppInfo.ShowItem && menuConfig.ActionMenu.AppInfo.PinToBottom)
                {
                    dataSource.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("APP_INFO"),
                        entryCommand = new Command(OnButtonAppInfoAsync),
                        entryGroupID = (uint) EntryGroupIDs.Menu,
                        entryGroupString = Language.Language.Instance.GetText("MAIN_MENU")
                    });
                }

                if (menuConfig.ActionMenu.RefreshApp.ShowItem && menuConfig.ActionMenu.RefreshApp.PinToBottom)
                {
                    dataSource.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("RELOAD_APP"),
                        entryCommand = new Command(OnButtonReloadAppAsync),
                        entryGroupID = (uint) EntryGroupIDs.Menu,
                        entryGroupString = Language.Language.Instance.GetText("MAIN_MENU")
                    });
                }

                if (menuConfig.ActionMenu.Logout.ShowItem && menuConfig.ActionMenu.Logout.PinToBottom)
                {
                    dataSource.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("LOGOUT"),
                        entryCommand = new Command(async () => { await LogoutAsync(); }),
                        entryGroupID = (uint) EntryGroupIDs.System,
                        entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                    });
                }

                if (menuConfig.ActionMenu.DeviceSelection.ShowItem && menuConfig.ActionMenu.DeviceSelection.PinToBottom)
                {
                    dataSource.Add(new MenuEntry
                    {
                        entryIcon = null, entryName = Language.Language.Instance.GetText("DEVICE_SELECTION"),
                        entryCommand = new Command(async () =>
                        {
                            DeviceSelectionPage deviceSelectionPage =
                                new DeviceSelectionPage(LandaRialication.Id, DeviceSelection, null);
                            deviceSelectionPage.InitPage(null);
                            await Navigation.PushAsync(deviceSelectionPage);
                        }),
                        entryGroupID = (uint) EntryGroupIDs.System,
                        entryGroupString = Language.Language.Instance.GetText("SYSTEM_MENU")
                    });
                }

                if (menuConfig.ActionMenu.PositionUpdate.ShowItem && menuConfig.ActionMenu.PositionUpdate.PinToBottom)
                {
                    dataSource.Add(new MenuEntry
                    {
                        entryIcon = null,
                        entryName = Language.Language.Instance.GetText("BACKGROUND_SENDER_MANUAL_UPDATE"),
                        entryCommand = new Command(SendManualPositionUpdate),
                        entryGroupID = (uint) EntryGroupIDs.Utils
                    });
                }
            }

            return footerMenu;
        }

        private void ListView_GroupExpanded(object sender, GroupExpandCollapseChangedEventArgs e)
        {
        }

        private void ListView_GroupCollapsed(object sender, GroupExpandCollapseChangedEventArgs e)
        {
        }

        /// <summary>
        /// Entries are keyed by their localized title. Assigning through the indexer replaces a
        /// base entry with the same title instead of throwing on a duplicate key.
        /// </summary>
        protected override Dictionary<string, Command> GetSystemMenu()
        {
            var menu = base.GetSystemMenu();

            // When the container hides the hamburger item, the menu is emptied, base entries
            // included.
            if (!Container.HideHamburgerMenuItem)
            {
                if (UIBase.AdditionalConfig.MenuElements.ShowAppInfo)
                {
                    menu[Language.Language.Instance.GetText("APP_INFO")] = new Command(OnButtonAppInfoAsync);
                }

                if (UIBase.AdditionalConfig.MenuElements.ShowReloadApp)
                {
                    menu[Language.Language.Instance.GetText("RELOAD_APP")] = new Command(OnButtonReloadAppAsync);
                }

                // Logout is added whenever the menu is not hidden, with no config flag of its own.
                menu[Language.Language.Instance.GetText("LOGOUT")] =
                    new Command(async () => { await LogoutAsync(); });

                if (UIBase.AdditionalConfig.MenuElements.ShowDeviceSelection)
                {
                    menu[Language.Language.Instance.GetText("DEVICE_SELECTION")] = new Command(async () =>
                    {
                        DeviceSelectionPage deviceSelectionPage =
                            new DeviceSelectionPage(LandaRialication.Id, DeviceSelection, null);
                        deviceSelectionPage.InitPage(null);
                        await Navigation.PushAsync(deviceSelectionPage);
                    });
                }

                if (UIBase.AdditionalConfig.MenuElements.ShowCockpit)
                {
                    menu[Language.Language.Instance.GetText("COCKPIT")] = new Command(async () =>
                    {
                        // The cockpit page is taken from _pageNavigation rather than created here.
                        await Navigation.PushAsync(_pageNavigation.GetPage<CockpitPage>());
                    });
                }

                // Background-sender entries need a config. The global switch also needs
                // IsAvailable and IsIntervalEnabled, and it uses the configured Title as its key
                // instead of localized text.
                if (BackgroundSenderConfig != null)
                {
                    if (BackgroundSenderConfig.GlobalSwitchConfig.IsAvailable &&
                        BackgroundSenderConfig.IsIntervalEnabled)
                    {
                        menu[BackgroundSenderConfig.GlobalSwitchConfig.Title] =
                            new Command(ToggleBackgroundSending);
                    }

                    if (UIBase.AdditionalConfig.MenuElements.ShowManualPositionUpdate)
                    {
                        menu[Language.Language.Instance.GetText("BACKGROUND_SENDER_MANUAL_UPDATE")] =
                            new Command(SendManualPositionUpdate);
                    }

                    if (UIBase.AdditionalConfig.MenuElements.ShowRefreshData)
                    {
                        menu[Language.Language.Instance.GetText("REFRESH_DATA")] = new Command(async () =>
                        {
                            await RefreshData();
                        });
                    }
                }
            }
            else
            {
                menu.Clear();
            }

            return menu;
        }

        /// <summary>
        /// The page is popped without animation before ReloadAppFunc runs, and the applications
        /// cache is cleared only after the reload task completes. Callers cannot await this method,
        /// because it returns void.
        /// </summary>
        private async void OnButtonReloadAppAsync()
        {
            await Navigation.PopAsync(false);
            await ReloadAppFunc.Invoke(LandaRialication, HasBackButton, false);
            ApplicationDataObj.ClearApplicationsCache();
        }

        /// <summary>
        /// Returns without doing anything when the user picks CANCEL. On OK, the page is removed
        /// from the stack first, then LogoutFunc(false) is awaited.
        /// </summary>
        private async Task LogoutAsync()
        {
            if (await DisplayAlert(Language.Language.Instance.GetText("LOGOUT"),
                Language.Language.Instance.GetText("LOGOUT_QUESTION"), Language.Language.Instance.GetText("OK"),
                Language.Language.Instance.GetText("CANCEL")))
            {
                Navigation.RemovePage(this);
                await LogoutFunc.Invoke(false);
            }
        }

        /// <summary>
        /// Orientation changes are ignored while the new-version alert is open, so the page is not
        /// rebuilt underneath it.
        /// </summary>
        protected override void OnOrientationChanged()
        {
            if (IsNewAppVersionDialogOpen)
            {
                return;
            }

            base.OnOrientationChanged();
        }

        /// <summary>
        /// The container is built through AbstractContainerViewBuilder, which receives the three
        /// view registries and uses NavigateToIdAsync for in-app navigation. The result is stacked
        /// under offlineModeBanner and placed at (0,0) in ContentWrapper.
        /// </summary>
        protected override View OnCreateUIStructure(ViewContainer container,
            Dictionary<string, IDataAware> dataAwareViews,
            Dictionary<string, ILiveDataAware> liveDataAwareViews,
            Dictionary<string, IViewLifecycle> lifecycleViews)
        {
            ScrollView = new ScrollView();
            ContentWrapper = new RelativeLayout();

            try
            {
                var tabViewBuilder = new AbstractContainerViewBuilder(
                    new AbstractContainerViewBuilderParams
                    {
                        CallingPage = this,
                        Container = container,
                        DataAwareViews = dataAwareViews, 
                        LiveDataAwareViews = liveDataAwareViews, 
                        LifecycleViews = lifecycleViews, 
                        DeviceSelection = DeviceSelection,
                        NavigationFunc = NavigateToIdAsync,
                        ParentContainer = null,
                        LandaRialication = LandaRialication
                    }
                );

                // The builder is expected to fill the dataAwareViews, liveDataAwareViews and
                // lifecycleViews dictionaries passed in above.
                View contentView = tabViewBuilder.Build();
                StackLayout stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        offlineModeBanner,
                        contentView
                    }
                };

                // Only the direct children of contentView are checked. If there are several
                // TabViews, the last one becomes BottomNavigationContainer. If contentView is not
                // a Layout<View>, nothing is assigned.
                FindBottomNavigationContainer(contentView);

                // The stack is sized with constants taken from the content's WidthRequest and
                // HeightRequest, not from constraints relative to the parent.
                ContentWrapper.Children.Add(stackLayout,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.Constant(contentView.WidthRequest),
                    Constraint.Constant(contentView.HeightRequest));
                // The activity indicator is added after the stack, so it comes later in
                // ContentWrapper's child order.
                CreateActivityIndicator(ContentWrapper);

                // With a scrollable element present, ContentWrapper is not placed inside the outer
                // ScrollView and is returned directly below.
                if (!HasScrollableElement)
                {
                    ScrollView.Content = ContentWrapper;
                }
            }
            catch (Exception exception)
            {
                // Any exception while building the layout replaces the ScrollView content with a
                // label. The label shows the localized error text, the exception message and the
                // stack trace.
                ScrollView.Content =
                    new Label
                    {
                        Text = Language.Language.Instance.GetText("UNABLE_TO_LOAD_LAYOUT") + exception.Message + " - " +
                               exception.StackTrace
                    };
            }

            if (HasScrollableElement)
            {
                return ContentWrapper;
            }

            return ScrollView;
        }

        /// <summary>
        /// Sets BottomNavigationContainer to a TabView found one level below the given view. It
        /// leaves the field unchanged if no TabView is found.
        /// </summary>
        private void FindBottomNavigationContainer(View content)
        {
            if (content is Layout<View> layout)
            {
                foreach (View childView in layout.Children)
                {
                    if (childView is TabView tabView)
                    {
                        BottomNavigationContainer = tabView;
                    }
                }
            }
        }

        /// <summary>
        /// The service is always stopped first, so it never keeps running with an earlier config. A
        /// null config returns before BuildContextMenu. Otherwise the config is stamped with the
        /// current user id, this app's id and the fallback device UUID, passed to Configure, and
        /// started only if IsEnabled.
        /// </summary>
        private void SetupBackgroundSender()
        {
            IBackgroundSenderService backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
            if (BackgroundSenderConfig == null)
            {
                backgroundSenderService.Stop();
                return;
            }

            backgroundSenderService.Stop();
            BackgroundSenderConfig.UserId = NorsaLixClient.GetCurrentUser().UserId;
            BackgroundSenderConfig.AppId = LandaRialication.Id;
            if (DeviceSelection != null)
            {
                BackgroundSenderConfig.FallbackDeviceUUID = DeviceSelection.FallbackDeviceUUID;
            }

            backgroundSenderService.Configure(BackgroundSenderConfig);
            if (BackgroundSenderConfig.IsEnabled)
            {
                backgroundSenderService.Start();
            }

            // The context menu is rebuilt after configuration, so GetSystemMenu sees the current
            // BackgroundSenderConfig.
            BuildContextMenu(Container);
        }

        /// <summary>
        /// Flips the service between running and stopped, based on IsRunning at the time of the
        /// tap.
        /// </summary>
        private void ToggleBackgroundSending()
        {
            IBackgroundSenderService backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
            if (backgroundSenderService.IsRunning())
            {
                backgroundSenderService.Stop();
            }
            else
            {
                backgroundSenderService.Start();
            }
        }

        /// <summary>
        /// Sends one update on demand, passing false and a single "message" entry in the
        /// dictionary.
        /// </summary>
        private async void SendManualPositionUpdate()
        {
            IBackgroundSenderService backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
            var userMessage = new Dictionary<string, string> {{"message", "this is a user message"}};
            await backgroundSenderService.SendManualUpdate(false, userMessage);
        }

        /// <summary>
        /// Cancelling ends the version-check loop. A new loop starts only when InitPage runs again
        /// and creates a new source.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Each pass waits reloadIntervalSeconds on the token, so cancellation also interrupts the
        /// wait; the TaskCanceledException is swallowed and the loop ends quietly. A result of -1
        /// is skipped. For example, a server version of 7 against a local AppVersion of 5 calls
        /// HandleNewAppVersion(7), and the loop keeps running afterwards.
        /// </summary>
        private async Task RealoadDataAsyncPeriodically()
        {
            try
            {
                while (!CancellationTokenSource.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(AppVersionReloadSettings.reloadIntervalSeconds),
                        CancellationTokenSource.Token);
                    // This catches a cancellation that arrives just after the delay finishes but
                    // before the server is queried.
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    int appVersion = await IsNorsalixServerReachable(LandaRialication.Id);
                    if (appVersion != -1 && appVersion > LandaRialication.AppVersion)
                    {
                        await HandleNewAppVersion(appVersion);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Spins with Task.Yield until LandaRialication is set, because the version check needs
        /// its Id. When the server returns -1, neither the version handling nor the base reload
        /// runs. A newer version replaces the normal data reload.
        /// </summary>
        public override async Task ReloadDataAsync(bool force)
        {
            while (LandaRialication == null)
            {
                await Task.Yield();
            }

            int appVersion = await IsNorsalixServerReachable(LandaRialication.Id);
            if (appVersion != -1)
            {
                if (appVersion > LandaRialication.AppVersion)
                {
                    await HandleNewAppVersion(appVersion);
                }
                else
                {
                    // An equal or lower server version falls through to the normal reload. For
                    // example, server 5 against local 5 calls the base reload.
                    await base.ReloadDataAsync(force);
                }
            }
        }

        /// <summary>
        /// The flag is cleared in finally, so orientation handling resumes even if the alert
        /// throws. The new version is stored and saved only after the alert is dismissed, so later
        /// checks compare against it and do not prompt again for the same version.
        /// </summary>
        private async Task HandleNewAppVersion(int appVersion)
        {
            IsNewAppVersionDialogOpen = true;
            try
            {
                await DisplayAlert(Language.Language.Instance.GetText("NEW_APP_VERSION_TITLE"),
                    Language.Language.Instance.GetText("NEW_APP_VERSION_MESSAGE"),
                    Language.Language.Instance.GetText("OK"));
            }
            finally
            {
                IsNewAppVersionDialogOpen = false;
            }

            LandaRialication.AppVersion = appVersion;
            ApplicationDataObj.Save();

            // This call is not awaited, because OnButtonReloadAppAsync returns void.
            // HandleNewAppVersion returns once the page pop has started.
            OnButtonReloadAppAsync();
        }
    }
}
