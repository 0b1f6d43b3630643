/*
 * Provides an abstract base for content pages that gives each page its shared services, a toolbar,
 * a popup host, an offline banner and an activity overlay. The constructor resolves services,
 * subscribes to orientation messages, makes the page Current and builds the toolbar through the
 * subclass's OnCreateToolbar. It then blocks while it fetches the UI structure, which decides
 * whether the page content sits inside a right-side navigation drawer. Finally it builds the
 * offline banner and sets it from a blocking reachability check. The online flag and the last
 * network status are static, so every page shares them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Syncfusion.DataSource;
using Syncfusion.SfNavigationDrawer.XForms;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Layouts;
using NorsaLix.BaseKit.Pages.Navigation;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Platform.Device;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Email;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Pages {
    public abstract class BaseContentPage : ContentPage {
        public enum PageTypes {
            NONE = 0,
            APPLICATIONPAGE = 1,
            APPLICATIONSUBPAGE = 2,
            APPLICATIONSPAGE = 3,
            LOGINPAGE = 4
        }

        /// <summary>
        /// Built by InitOfflineBanner and only toggled by this class; its non-null branches assume
        /// InitOfflineBanner has already run.
        /// </summary>
        public Grid offlineModeBanner;
        /// <summary>
        /// Stays null when there is no current app or company at construction time.
        /// </summary>
        protected UIBase uiBase;
        protected ApplicationData ApplicationDataObj { get; private set; }
        protected ITMatixClient NorsaLixClient { get; private set; }
        protected ILocaService Loca { get; set; }
        protected IDataPersistenceService DataPersistenceService { get; set; }

        /// <summary>
        /// Static and only ever set to true by the constructor, so once any page is built with the
        /// flag, later pages see true as well.
        /// </summary>
        protected static bool IsDeviceSelectionPage;

        private INetwork Network { get; set; }
        // The app's state, read through whichever page is current (a page that never checked,
        // such as the signature page, sees the last check).
        private static bool isOnlineMode;
        // The last status the platform reported, shown again by a page that was hidden when it
        // changed.
        private static NetworkStatus? lastNetworkStatus;

        private double SavedWidth { get; set; }
        private double SavedHeight { get; set; }
        private bool NeedsOrientationChange { get; set; }

        /// <summary>
        /// Holds whichever page was constructed or appeared most recently, since both the
        /// constructor and OnAppearing assign it.
        /// </summary>
        public static BaseContentPage Current { get; set; }

        private bool SecondaryToolbarVisible { get; set; }
        private ToolbarMenuLayout ToolbarMenuLayout { get; set; }

        protected PopupLayout PopupLayout { get; private set; }

        protected SfNavigationDrawer navigationDrawer { get; private set; }

        /// <summary>
        /// Counts outstanding ToggleActivityIndicator(true) calls so that overlapping operations
        /// share one overlay.
        /// </summary>
        private int ActivityCounter { get; set; }

        protected RelativeLayout ActivityIndicatorContainer { get; set; }

        protected ActivityIndicator ActivityIndicator { get; set; }

        protected IPagePresenter _pageNavigation;

        public PageTypes pageType = PageTypes.NONE;

        public bool IsAppOnline {
            get => isOnlineMode;
        }

        /// <summary>
        /// Hides ContentPage.Content for derived classes, so their `Content = view` assignments
        /// land inside PopupLayout, and the popup host stays the root. This class itself reaches
        /// the real root through base.Content.
        /// </summary>
        protected View Content {
            set => PopupLayout.Content = value;
        }

        public virtual void SetPageType(PageTypes type) {
            pageType = type;
        }

        public BaseContentPage(bool isDeviceSelectionPage = false) {
            if (isDeviceSelectionPage) {
                IsDeviceSelectionPage = true;
            }

            InitNetwork();

            ApplicationDataObj = Resolver.Resolve<ApplicationData>();
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            Loca = Resolver.Resolve<ILocaService>();
            DependencyService.Get<ILocale>();

            DataPersistenceService = DependencyService.Get<IDataPersistenceService>();

            _pageNavigation = Resolver.Resolve<IPagePresenter>();

            // Sets a flag only; OnSizeAllocated reacts once the new size actually arrives.
            MessagingCenter.Subscribe<NorsaLixBaseApp>(this, "OrientationChange", (sender) => { OnAppOrientationChanged(); });

            Current = this;

            // Runs before the derived constructor body, so OnCreateToolbar must not depend on
            // fields that constructor sets. PopupLayout does not exist yet at this point either.
            CreateToolbars();

            PopupLayout = new PopupLayout();

            UIStructureResponse uIStructureResponse = null;

            if (ApplicationDataObj != null && ApplicationDataObj.CurrentApp != null &&
                ApplicationDataObj.CurrentCompany != null) {
                // Task.Run moves the async call off the caller's context and .Result blocks
                // construction until the UI structure arrives.
                uIStructureResponse = Task.Run(async () => { return await NorsaLixClient.GetUIStructureAsync(ApplicationDataObj.CurrentApp.Id, true); }).Result;

                uiBase = uIStructureResponse.UIBase;
            }

            // The drawer is always created, but it only hosts the page when the custom context
            // menu is enabled; otherwise it stays detached.
            navigationDrawer = new SfNavigationDrawer {
                DrawerWidth = 260
            };

            if (uIStructureResponse != null && uIStructureResponse.UIBase != null && uIStructureResponse.UIBase.DeviceSelection.ContextMenuConfig != null &&
                uIStructureResponse.UIBase.DeviceSelection.ContextMenuConfig.UseCustomMenu == true) {
                navigationDrawer.Position = Position.Right;
                navigationDrawer.DrawerHeaderHeight = 100;
                navigationDrawer.DrawerFooterHeight = 100;
                navigationDrawer.ContentView = PopupLayout;
                base.Content = navigationDrawer;
            }
            else {
                base.Content = PopupLayout;
            }


            InitOfflineBanner();

            // Blocks on the host reachability check. When the host is reachable, the platform's
            // connection status picks the banner state; otherwise the banner is forced to the
            // offline state.
            if (Task.Run<bool>(() => { return IsNetworkAvailable(); }).GetAwaiter().GetResult()) {
                UpdateOfflineBanner(Network.InternetConnectionStatus());
            }
            else {
                UpdateOfflineBanner(NetworkStatus.NotReachable);
            }
        }

        protected void InitNetwork() {
            var device = Resolver.Resolve<IDevice>();
            Network = device.Network;

            // The handler is attached here, detached while the page is hidden and attached again
            // when the page reappears.
            Network.ReachabilityChanged += OnNetworkReachabilityChanged;
        }

        /// <summary>
        /// Detaching while hidden keeps hidden pages from updating their banners. The status they
        /// miss is replayed from lastNetworkStatus in OnAppearing.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();

            Network.ReachabilityChanged -= OnNetworkReachabilityChanged;
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Removing before adding keeps a single subscription. This matters on the first
            // appearance, when the constructor has already attached the handler without an
            // OnDisappearing in between.
            Network.ReachabilityChanged -= OnNetworkReachabilityChanged;
            Network.ReachabilityChanged += OnNetworkReachabilityChanged;
            if (lastNetworkStatus.HasValue) {
                UpdateOfflineBanner(lastNetworkStatus.Value);
            }

            Current = this;

            // Closes a drawer left open, so a page the user returns to shows its content first.
            if (navigationDrawer is object && navigationDrawer.IsOpen) {
                navigationDrawer.ToggleDrawer();
            }
        }

        /// <summary>
        /// Returns the app version from a successful ping, or -1 when the network is unreachable or
        /// the ping fails. For example, a reachable host with an error response sets the banner
        /// visible, makes the shared flag offline and returns -1. With no network, only the flag
        /// changes and the banner is left as it was.
        /// </summary>
        protected async Task<int> IsNorsalixServerReachable(string applicationId) {
            int appVersion = -1;

            if (await IsNetworkAvailable()) {
                var res = await NorsaLixClient.PingCompanyAsync(applicationId);

                if (res == null) {
                    UpdateOfflineBanner(true);
                    isOnlineMode = false;
                }
                else if (res.IsError()) {
                    UpdateOfflineBanner(true);
                    isOnlineMode = false;
                }
                else {
                    UpdateOfflineBanner(false);
                    isOnlineMode = true;

                    appVersion = res.AppVersion;
                }
            }
            else {
                isOnlineMode = false;
            }

            return appVersion;
        }

        /// <summary>
        /// Probes DefaultSettings.MasterServerHost and gives up after the configured timeout in
        /// seconds.
        /// </summary>
        protected async Task<bool> IsNetworkAvailable() {
            return await Network.IsReachable(DefaultSettings.MasterServerHost, TimeSpan.FromSeconds(DefaultSettings.ReachibilityCheckTimeoutSeconds));
        }

        /// <summary>
        /// Records the status for other pages before updating this page's banner.
        /// </summary>
        private void OnNetworkReachabilityChanged(NetworkStatus networkStatus) {
            lastNetworkStatus = networkStatus;
            UpdateOfflineBanner(networkStatus);
        }

        /// <summary>
        /// Only NotReachable shows the banner; every other status hides it.
        /// </summary>
        private void UpdateOfflineBanner(NetworkStatus networkStatus) {
            if (networkStatus == NetworkStatus.NotReachable) {
                if (offlineModeBanner is object) {
                    offlineModeBanner.IsVisible = true;
                }
            }
            else {
                offlineModeBanner.IsVisible = false;
            }
        }

        /// <summary>
        /// Used by the server ping, where a failed ping counts as offline even when the platform
        /// reports a connection.
        /// </summary>
        private void UpdateOfflineBanner(bool isVisible) {
            offlineModeBanner.IsVisible = isVisible;
        }

        protected void InitOfflineBanner() {
            var label = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex(DefaultColors.OfflineModeText),
                FontSize = 20,
                Text = Language.Language.Instance.GetText("OFFLINE_NOTE_TITLE_BAR")
            };

            // Starts hidden; a derived page must place this grid in its own layout for it to
            // appear.
            offlineModeBanner = new Grid {
                BackgroundColor = Color.FromHex(DefaultColors.OfflineModeBackground),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            offlineModeBanner.Children.Add(label);
        }

        /// <summary>
        /// The subclass fills the list first; the platform branch then decides how the items are
        /// shown. Any platform other than iOS or Android throws.
        /// </summary>
        protected void CreateToolbars() {
            List<ToolbarItem> items = new List<ToolbarItem>();

            OnCreateToolbar(ref items);

            ToolbarItems.Clear();

            if (Device.RuntimePlatform == Device.iOS) {
                CreateiOSToolbar(items);
            }
            else if (Device.RuntimePlatform == Device.Android) {
                CreateAndroidToolbar(items);
            }
            else {
                throw new NotSupportedException("No iOS nor Android...");
            }
        }

        private void CreateAndroidToolbar(List<ToolbarItem> items) {
            foreach (var item in items) {
                ToolbarItems.Add(item);
            }
        }

        /// <summary>
        /// iOS keeps only primary items in the bar and moves secondary ones into a popup menu. For
        /// example, two primary and three secondary items give a bar of three entries (the two plus
        /// a "☰" toggle) and a menu of three.
        /// </summary>
        private void CreateiOSToolbar(List<ToolbarItem> items) {
            foreach (var item in items) {
                if (item.Order == ToolbarItemOrder.Primary) {
                    ToolbarItems.Add(item);
                }
            }

            items.RemoveAll((item) => item.Order == ToolbarItemOrder.Primary);

            // The toggle is added only when secondary items remain, yet the menu layout is built
            // even from an empty list.
            if (items.Count > 0) {
                var toogleItem = new ToolbarItem { Order = ToolbarItemOrder.Primary };
                toogleItem.Text = "☰";
                toogleItem.Command = new Command(ToggleSecondaryToolbar);
                ToolbarItems.Add(toogleItem);
            }

            ToolbarMenuLayout = new ToolbarMenuLayout(items, ToggleSecondaryToolbar, new ToolbarMenuStyle());
        }

        /// <summary>
        /// SecondaryToolbarVisible mirrors the popup state, so each call flips it. The popup
        /// anchors to the root content, which is the drawer or PopupLayout.
        /// </summary>
        protected void ToggleSecondaryToolbar() {
            if (SecondaryToolbarVisible) {
                PopupLayout.DismissPopup();
                SecondaryToolbarVisible = false;
            }
            else {
                SecondaryToolbarVisible = true;
                PopupLayout.ShowPopup(ToolbarMenuLayout, base.Content, PopupLayout.PopupLocation.RightTop, 0f, 0f);
            }
        }

        protected abstract void OnCreateToolbar(ref List<ToolbarItem> items);

        private void OnAppOrientationChanged() {
            NeedsOrientationChange = true;
        }

        /// <summary>
        /// Publishes the size to UITools on every allocation. The first allocation with a non-zero
        /// size only records it. After that, a size change fires OnOrientationChanged only when an
        /// OrientationChange message came first. For example, with 400×800 saved, a message and
        /// then 800×400 fires the callback and saves 800×400. Without the message, the change is
        /// ignored and 400×800 stays saved.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            UITools.LayoutWidth = width;
            UITools.LayoutHeight = height;

            if (SavedWidth == 0 || SavedHeight == 0) {
                SavedWidth = width;
                SavedHeight = height;
                return;
            }
            else {
                if (width != SavedWidth || height != SavedHeight) {
                    if (NeedsOrientationChange) {
                        NeedsOrientationChange = false;

                        SavedWidth = width;
                        SavedHeight = height;

                        OnOrientationChanged();
                    }
                }
            }

            // Not reached on the first recorded allocation, because that branch returns early.
            if (ToolbarMenuLayout is object) {
                ToolbarMenuLayout.DoLayout();
            }
        }

        /// <summary>
        /// Override point for derived pages; runs from OnSizeAllocated after the new size has been
        /// saved.
        /// </summary>
        protected virtual void OnOrientationChanged() {
        }

        /// <summary>
        /// The app name, version and device id appear as sheet buttons for display. Only the e-mail
        /// and privacy-policy choices lead to an action, and any other choice simply returns.
        /// </summary>
        protected async void OnButtonAppInfoAsync() {
            var deviceInfosService = Resolver.Resolve<IDeviceInfosService>();
            string deviceId = deviceInfosService.GetUniqueDeviceId();

            string eMail = Language.Language.Instance.GetText("SEND_DEVICE_INFO_VIA_MAIL");
            string privacyPolicy = Language.Language.Instance.GetText("PRIVACY_POLICY");

            string sendInfo = await DisplayActionSheet(Language.Language.Instance.GetText("APP_INFO_DIALOGUE_TITLE"), Language.Language.Instance.GetText("OK"), eMail, Language.Language.Instance.GetText("NORSALIX_BASEKIT"),
                BuildInfo.FullVersion, deviceId, privacyPolicy);

            if (sendInfo == eMail) {
                var emailService = Resolver.Resolve<IEmailService>();

                // The draft goes to DefaultSettings.EmailDefaultRecipient. The false argument is
                // passed as the draft's third option.
                if (emailService.CanSend) {
                    // Without a current company or stored credentials, those fields are left
                    // empty.
                    string subject = $"[Phone_TCU] [{ApplicationDataObj?.CurrentCompany?.CompanyName}]";
                    string text = $"Device Id: {deviceId}\nUser: {ApplicationDataObj?.Credentials?.UserName}\nApp Version: {BuildInfo.FullVersion}";
                    emailService.ShowDraft(subject, text, false, DefaultSettings.EmailDefaultRecipient);
                }
                else {
                    await DisplayAlert(Language.Language.Instance.GetText("ERROR"), Language.Language.Instance.GetText("ERROR_EMAIL_NOT_CONFIGURED"), Language.Language.Instance.GetText("OK"));
                }
            }
            else if (sendInfo == privacyPolicy) {
                // The privacy-policy address comes from the localized texts, so each language can
                // point to its own page.
                Device.OpenUri(new Uri(Language.Language.Instance.GetText("PRIVACY_POLICY_LINK")));
            }
        }

        /// <summary>
        /// Stores values under the URL placeholder keys. The phone id is always stored, the user id
        /// only when a current user exists, and the user name only when credentials are available.
        /// Keys for missing values are not written, so any earlier value under them stays.
        /// </summary>
        protected void AddFixedKeywordsToKeyValueStore() {
            var _keyValueStoreService = Resolver.Resolve<IKeyValueStoreService>();
            var _deviceInfosService = Resolver.Resolve<IDeviceInfosService>();

            _keyValueStoreService.Save(DefaultSettings.UrlPlaceholderPhoneId, _deviceInfosService.GetUniqueDeviceId());

            User user = NorsaLixClient.GetCurrentUser();

            if (user is object) {
                _keyValueStoreService.Save(DefaultSettings.UrlPlaceholderUserId, user.UserId.ToString());
            }

            if (ApplicationDataObj.IsCredentialsAvailable) {
                _keyValueStoreService.Save(DefaultSettings.UrlPlaceholderUserName, ApplicationDataObj.Credentials.UserName);
            }
        }

        /// <summary>
        /// Adds a full-size overlay to the given wrapper with the indicator centred in it. Both
        /// start hidden until ToggleActivityIndicator shows them.
        /// </summary>
        protected void CreateActivityIndicator(RelativeLayout contentWrapper) {
            ActivityIndicatorContainer = new RelativeLayout {
                IsVisible = false,
                BackgroundColor = Color.FromHex(DefaultColors.ActivityIndicatorBackground),
            };

            ActivityIndicator = new ActivityIndicator {
                IsVisible = false,
                IsRunning = false,
                Color = Color.FromHex(DefaultColors.ActivityIndicator),
            };

            ActivityIndicatorContainer.Children.Add(
                ActivityIndicator,
                Constraint.RelativeToParent((parent) => {
                                                // Centres horizontally by offsetting half the
                                                // indicator's default width from the parent's
                                                // midpoint.
                                                return parent.Width / 2 - DefaultSizes.ActivityIndicator.Width / 2;
                                            }),
                Constraint.RelativeToParent(
                                            (parent) => {
                                                return parent.Height / 2 - DefaultSizes.ActivityIndicator.Height / 2;
                                            }),
                Constraint.Constant(DefaultSizes.ActivityIndicator.Width),
                Constraint.Constant(DefaultSizes.ActivityIndicator.Width));


            contentWrapper.Children.Add(
                ActivityIndicatorContainer,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(
                                            (parent) => {
                                                return parent.Width;
                                            }),
                Constraint.RelativeToParent(
                                            (parent) => {
                                                return parent.Height;
                                            }));
        }

        /// <summary>
        /// Reference-counted. Two true calls raise the counter to 2 and show the overlay, one false
        /// leaves 1 and keeps it shown, and a second false hides it. A false at zero is ignored.
        /// The call does nothing until CreateActivityIndicator has run.
        /// </summary>
        public void ToggleActivityIndicator(bool value) {
            if (ActivityIndicatorContainer is object && ActivityIndicator is object) {
                if (value) {
                    ActivityCounter++;
                }
                else {
                    if (ActivityCounter > 0) {
                        ActivityCounter--;
                    }
                }

                if (ActivityCounter > 0 && !ActivityIndicatorContainer.IsVisible) {
                    ActivityIndicatorContainer.IsVisible = true;
                    ActivityIndicator.IsVisible = true;
                    ActivityIndicator.IsRunning = true;
                }
                else if (ActivityCounter <= 0 && ActivityIndicatorContainer.IsVisible) {
                    ActivityIndicatorContainer.IsVisible = false;
                    ActivityIndicator.IsVisible = false;
                    ActivityIndicator.IsRunning = false;
                    // Resets the counter to keep it from staying negative.
                    ActivityCounter = 0;
                }
            }
        }
    }
}
