/*
 * Shows the current company's applications as a grid of icon buttons and runs the start-up chain
 * that leads there: company key entry when no company is stored, then login, then an
 * email-verification check, then fetching the application list. InitPage loads persisted data and
 * forwards any stored push token before the verification check. When the list arrives, it is saved
 * into ApplicationDataObj and LoadApplications builds the grid, waiting until UITools reports a
 * valid layout and picking an application to open automatically. Tapping a button, or an
 * auto-load, runs LoadApplication, which fetches the UI structure and device groups, handles extra
 * permissions and pushes an ApplicationPage.
 */
namespace NorsaLix.BaseKit.Pages {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using NorsaLix.BaseKit.Elements;
    using NorsaLix.BaseKit.DTOs;
    using NorsaLix.BaseKit.Views;
    using NorsaLix.BaseKit.Language;
    using NorsaLix.BaseKit.Services;
    using NorsaLix.BaseKit.Services.Impl.Responses;
    using NorsaLix.BaseKit.Utils.Tools;
    using NorsaLix.BaseKit.Logging;
    using XLabs.Ioc;
    using Microsoft.AppCenter.Crashes;
    using NorsaLix.BaseKit.Views.Builders;
    using System.Diagnostics.Contracts;
    using NorsaLix.BaseKit.Utils.Miscellaneous;
    using Plugin.PushNotification;
    using NorsaLix.BaseKit.Push;
    using XLabs.Platform.Device;
    using XLabs.Platform.Services;
    using XLabs.Caching;
    using NorsaLix.BaseKit.Reporting;
    using NorsaLix.BaseKit.Views.GenericReporting;
    using Size = NorsaLix.BaseKit.Elements.Size;

    public class ApplicationsPage : BaseContentPage {
        /// <summary>
        /// Rebuilt from scratch on every LoadApplications call that gets past the layout check,
        /// then wrapped in a scroll view as the page content.
        /// </summary>
        private Grid GridApplications {
            get;
            set;
        }

        protected IUserInformationService UserService;
        /// <summary>
        /// The application last opened by a tap. Auto-loaded applications are not stored here, so
        /// OnAppearing only reopens one the user chose.
        /// </summary>
        private LandaRialication currentApp;
        /// <summary>
        /// Becomes true only after the first successful list fetch in PerformAppLoadingAsync, and
        /// logout sets it back to false. It gates orientation rebuilds and deferred loads.
        /// </summary>
        protected bool IsInitialized { get; set; }

        /// <summary>
        /// Cleared by the first LoadApplications call that passes the layout check. A deferred load
        /// from OnSizeAllocated can therefore only auto-open an application if the grid has never
        /// been built.
        /// </summary>
        private bool IsInitialLoading { get; set; } = true;
        /// <summary>
        /// Set when LoadApplications is called before the layout is valid; OnSizeAllocated repeats
        /// the load once it is.
        /// </summary>
        private bool NeedsDelayedApplicationLoad { get; set; }
        /// <summary>
        /// One-shot flag. The first empty application list triggers a relogin or the login page,
        /// and any later empty list shows the NO_APPLICATIONS label instead.
        /// </summary>
        private bool ShouldTryRelogin = true;
        /// <summary>
        /// Set from outside the page and consumed, meaning reset to false, the next time
        /// OnAppearing finds a currentApp.
        /// </summary>
        public bool LoadLastApp;

        /// <summary>
        /// Passes false to the base constructor and tags the page with the APPLICATIONSPAGE type.
        /// </summary>
        public ApplicationsPage() : base(false) {
            SetPageType(BaseContentPage.PageTypes.APPLICATIONSPAGE);
        }

        /// <summary>
        /// Being async void, callers cannot await it. It goes straight to the verification check
        /// and skips CheckPreconditions, so it expects ApplicationDataObj to hold a current company
        /// once LoadData has run, because the title reads CurrentCompany.CompanyName.
        /// </summary>
        public virtual async void InitPage() {
            UserService = Resolver.Resolve<IUserInformationService>();
            NavigationPage.SetHasBackButton(this, false);
            ToolbarItems.Clear();
            Content = CreateLoadingView();
            // Must run before the title line, which reads CurrentCompany from the loaded data.
            LoadData();
            Title = ApplicationDataObj.CurrentCompany.CompanyName + " " + Language.Instance.GetText("APPLICATIONS", "Applications");
            // The null check skips forwarding when nothing was loaded from
            // push_registration_infos.json.
            PushRegistrationInfos pushRegistrationInfos = Resolver.Resolve<IDataPersistenceService>().Load<PushRegistrationInfos>("push_registration_infos.json");
            if (pushRegistrationInfos != null) {
                await NorsaLixClient.ForwardPushTokenInfo(pushRegistrationInfos);
            }
            await PerformRegisterAsync();
        }

        protected virtual void LoadData() {
            ApplicationDataObj.Load();
        }

        protected virtual void FinalVerification() {
            CheckPreconditions();
        }

        /// <summary>
        /// A centred spinner with the LOADING text. It stands in as Content while network calls run
        /// and is replaced by the grid, the NO_APPLICATIONS label or the restored earlier view.
        /// </summary>
        protected virtual View CreateLoadingView() {
            StackLayout layout = new StackLayout();
            layout.Children.Add(new ActivityIndicator {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.FromHex(DefaultColors.ActivityIndicator)
            });
            layout.Children.Add(new Label { Text = Language.Instance.GetText("LOADING"), HorizontalTextAlignment = TextAlignment.Center });
            layout.HorizontalOptions = LayoutOptions.Center;
            layout.VerticalOptions = LayoutOptions.Center;
            return layout;
        }

        public virtual void CheckPreconditions() {
            // Queues the async check on the main thread because it pushes pages and clears toolbar
            // items. This method returns before that work finishes.
            Device.BeginInvokeOnMainThread(async () => {
                await CheckPreconditionsAsync();
            });
        }

        /// <summary>
        /// With no current company, the user enters a company key first, and PostCompanyLoginAsync
        /// continues the chain after that. Otherwise the chain goes straight to login.
        /// </summary>
        private async Task CheckPreconditionsAsync() {
            if (ApplicationDataObj.CurrentCompany == null) {
                ToolbarItems.Clear();
                CompanyKeyPage companyKeyPage = _pageNavigation.GetPage<CompanyKeyPage>();
                companyKeyPage.InitPage(PostCompanyLoginAsync);
                await Navigation.PushAsync(companyKeyPage);
            }
            else {
                await PerformLoginAsync();
            }
        }

        /// <summary>
        /// Pops the company key page before pushing the login page, so the key page is not left on
        /// the stack.
        /// </summary>
        private async Task PostCompanyLoginAsync() {
            await Navigation.PopAsync();
            await PerformLoginAsync();
        }

        /// <summary>
        /// Points the client at the company's base URL before the login page is shown, so later
        /// requests go to that company's server. LoginPage receives PerformRegisterAsync and
        /// ResetApp as its two callbacks.
        /// </summary>
        protected virtual async Task PerformLoginAsync() {
            NorsaLixClient.SetBaseUrl(ApplicationDataObj.CurrentCompany.CompanyBaseUrl);
            Title = ApplicationDataObj.CurrentCompany.CompanyName + " " + Language.Instance.GetText("APPLICATIONS");
            ToolbarItems.Clear();
            LoginPage secondPage = _pageNavigation.GetPage<LoginPage>();
            secondPage.InitPage(PerformRegisterAsync, ResetApp);
            await Navigation.PushAsync(secondPage);
            // Removes every page below the newly pushed one, walking downward so the indices still
            // to be visited stay valid. With the stack [Applications, Login], i starts at 0 and
            // removes this page, leaving LoginPage as the only page.
            for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--) {
                Navigation.RemovePage(Navigation.NavigationStack[i]);
            }
        }

        /// <summary>
        /// If the status request throws, the message is shown and the method stops, and the page
        /// stays as it was. Unverified or pending accounts go to RegisterPage; every other status,
        /// ACTIVE included, goes on to load applications.
        /// </summary>
        protected virtual async Task PerformRegisterAsync() {
            string verificationStatus = "";
            try {
                verificationStatus = await UserService.GetEmailVerificationStatus();
            }
            catch (Exception e) {
                await DisplayAlert(Language.Instance.GetText("ERROR"), Loca.Get(e.Message), Language.Instance.GetText("OK"));
                return;
            }
            if (verificationStatus == StatusMessages.EmailVerification_UNVERIFIED || verificationStatus == StatusMessages.EmailVerification_PENDING) {
                ToolbarItems.Clear();
                RegisterPage nextPage = _pageNavigation.GetPage<RegisterPage>();
                nextPage.InitPage(verificationStatus);
                // Keeps only the top two pages before pushing RegisterPage. With a count of 2 the
                // loop starts at -1 and removes nothing; with [A, B, C] it removes A, so the stack
                // ends as [B, C, RegisterPage].
                for (int i = Navigation.NavigationStack.Count - 3; i >= 0; i--) {
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
                await Navigation.PushAsync(nextPage);
            }
            else if (verificationStatus == StatusMessages.EmailVerification_ACTIVE) {
                await PerformAppLoadingAsync();
            } else {
                await PerformAppLoadingAsync();
            }
        }

        private async Task PerformAppLoadingAsync() {
            // On an error response nothing changes: the current content stays and IsInitialized
            // remains false.
            ApplicationsResponse getApplicationsResponse = await NorsaLixClient.GetApplicationsAsync(true);
            if (!getApplicationsResponse.IsError()) {
                // Replaces both the application list and the server's start options, and persists
                // them before the grid is built with auto-open allowed and the image cache kept.
                ApplicationDataObj.ApplicationsInfo = new ApplicationsInfo {
                    Applications = getApplicationsResponse.Applications,
                    StartOptions = getApplicationsResponse.StartOptions
                };
                ApplicationDataObj.Save();
                LoadApplications(true, false);
                // Set after LoadApplications, so when that call was deferred for layout reasons,
                // OnSizeAllocated sees IsInitialized true and finishes the load.
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Rebuilds the grid for the new orientation's column count without auto-opening or
        /// refreshing images. Before the first successful fetch there is no list to rebuild.
        /// </summary>
        protected override void OnOrientationChanged() {
            if (IsInitialized) {
                Content = CreateLoadingView();
                LoadApplications(false, false);
            }
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // Fires only for a load that was deferred earlier, and passes IsInitialLoading so that
            // auto-open is tried only if no grid has ever been built.
            if (UITools.IsLayoutValid && IsInitialized && NeedsDelayedApplicationLoad) {
                LoadApplications(IsInitialLoading, false);
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the user cannot navigate back from
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Stops the background sender every time this page becomes visible.
            IBackgroundSenderService backgroundSenderService = Resolver.Resolve<IBackgroundSenderService>();
            backgroundSenderService.Stop();
            Title = ApplicationDataObj.CurrentCompany.CompanyName + " " + Language.Instance.GetText("APPLICATIONS");
            CreateToolbars();
            // Reopens the last tapped application from cache once per LoadLastApp request, with a
            // back button.
            if (currentApp != null && LoadLastApp) {
                LoadLastApp = false;
                Device.BeginInvokeOnMainThread(async () => { await LoadApplication(currentApp, true, true); });
            }
        }

        /// <summary>
        /// autoLoadApp decides whether an application may be opened automatically after the grid is
        /// built. invalidateImageCache makes each icon be removed from the image cache so it is
        /// downloaded again.
        /// </summary>
        protected void LoadApplications(bool autoLoadApp, bool invalidateImageCache) {
            // Defers the whole build until the layout is valid; OnSizeAllocated retries it.
            if (!UITools.IsLayoutValid) {
                NeedsDelayedApplicationLoad = true;
                return;
            }
            IsInitialLoading = false;
            NeedsDelayedApplicationLoad = false;
            // A null at any level of the chain, or an empty list, falls through to the relogin
            // branch.
            if (ApplicationDataObj?.ApplicationsInfo?.Applications?.Count > 0) {
                int gridColumns = UITools.IsDeviceOrientationPortrait ? DefaultSettings.AppGridColumsPortrait : DefaultSettings.AppGridColumsLandscape;

                // Each cell takes 1/gridColumns of the reference size; with 4 columns, each button
                // is 0.25 of it.
                Size screenButtonSizeRelative = new Size(1.0 / gridColumns, 1.0 / gridColumns);
                Size buttonMarginRelative = new Size(DefaultSettings.AppGridButtonMarginX / gridColumns, DefaultSettings.AppGridButtonMarginY / gridColumns);
                Size buttonSize = UITools.CalculateAbsoluteSize(screenButtonSizeRelative, false);
                // Forces square buttons by copying the computed width into the height.
                buttonSize.Height = buttonSize.Width;
                GridApplications = new Grid();
                GridApplications.VerticalOptions = LayoutOptions.FillAndExpand;
                GridApplications.RowSpacing = 0;
                GridApplications.ColumnSpacing = 0;
                GridApplications.Padding = new Thickness(0);
                GridApplications.BackgroundColor = Color.FromHex(DefaultColors.ApplicationsGridBackground);

                GridApplications.ColumnDefinitions = new ColumnDefinitionCollection();
                for (int i = 0; i < gridColumns; i++) {
                    GridApplications.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }
                // Rounds the row count up. For example, 7 applications in 3 columns give 7 / 3 =
                // 2, and the remainder 1 adds a third row.
                int numberOfRows = ApplicationDataObj.ApplicationsInfo.Applications.Count / gridColumns;
                if (ApplicationDataObj.ApplicationsInfo.Applications.Count % gridColumns != 0) {
                    numberOfRows += 1;
                }
                GridApplications.RowDefinitions = new RowDefinitionCollection();
                for(int i = 0; i < numberOfRows; i++) {
                    GridApplications.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }

                for (int i = 0; i < ApplicationDataObj.ApplicationsInfo.Applications.Count; i++) {
                    LandaRialication application = ApplicationDataObj.ApplicationsInfo.Applications[i];
                    View viewApp = CreateApplicationButton(application, buttonSize, invalidateImageCache);
                    // Fills row by row: index i goes to column i % gridColumns and row i /
                    // gridColumns, so with 3 columns, i = 5 lands in column 2, row 1.
                    GridApplications.Children.Add(viewApp, i % gridColumns, i / gridColumns);
                }

                ScrollView scrollView = new ScrollView();
                scrollView.Content = GridApplications;
                RelativeLayout innerRelativeLayout = new RelativeLayout();
                RelativeLayout relativeLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
                // Pins the scroll view at x = 0 and leaves its other constraints unset.
                relativeLayout.Children.Add(scrollView, Constraint.Constant(0), null, null, null);
                Content = relativeLayout;

                if (autoLoadApp) {
                    bool hasBackButton = true;
                    LandaRialication applicationToAutoload = null;

                    // Always auto-load if there is only one application
                    if (ApplicationDataObj.ApplicationsInfo.Applications.Count == 1) {
                        applicationToAutoload = ApplicationDataObj.ApplicationsInfo.Applications[0];
                    }
                    // But an URL given by the server (e.g. per push notification) overrides it
                    if (ApplicationDataObj.ApplicationsInfo.StartOptions != null) {
                        // Matches the start options' Id against the list. If no application has
                        // that Id, the single-application choice, or no choice, stays in effect.
                        LandaRialication applicationFromStartOptions = ApplicationDataObj.ApplicationsInfo.Applications.Find(app => app.Id == ApplicationDataObj.ApplicationsInfo.StartOptions.Id);
                        if (applicationFromStartOptions != null) {
                            applicationToAutoload = applicationFromStartOptions;
                        }
                    }

                    if (applicationToAutoload != null) {
                        // Queued on the main thread, so the grid is set as Content before the
                        // application page is pushed over it.
                        Device.BeginInvokeOnMainThread(async () => {
                            await LoadApplication(applicationToAutoload, hasBackButton, true);
                        });
                    }
                }
            }
            else {
                if (ShouldTryRelogin) {
                    ShouldTryRelogin = false;
                    // When stored credentials exist, a login followed by a re-fetch is queued. The
                    // immediate call below finds the list still empty and ShouldTryRelogin already
                    // false, so it shows the NO_APPLICATIONS label until the re-fetch rebuilds the
                    // grid.
                    if (ApplicationDataObj != null && ApplicationDataObj.IsCredentialsAvailable) {
                        Device.BeginInvokeOnMainThread(async () => {
                            // Just try to login and reload the applications
                            await NorsaLixClient.LoginAsync(ApplicationDataObj.Credentials);
                            await PerformAppLoadingAsync();
                        });
                        LoadApplications(false, true);
                    }
                    else {
                        // With no stored credentials, the user is sent to the login page.
                        Device.BeginInvokeOnMainThread(async () => {
                            // Go to the login page
                            await PerformLoginAsync();
                        });
                    }
                }
                else {
                    // Reached when the list is empty again after the one relogin attempt was used
                    // up.
                    Content = new Label { Text = Language.Instance.GetText("NO_APPLICATIONS") };
                }
            }
        }

        /// <summary>
        /// Adds five secondary menu items; only logout passes true to ask the user for confirmation
        /// first.
        /// </summary>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items) {
            items.Add(new ToolbarItem {
                Text = Language.Instance.GetText("SETTINGS_MENU_LOGOUT"),
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(async () => {
                    await OnButtonLogoutClickedAsync(true);
                })
            });
            items.Add(new ToolbarItem {
                Text = Language.Instance.GetText("SETTINGS_MENU_RELOADAPPS"),
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(OnButtonReloadAppsAsync)
            });

            items.Add(new ToolbarItem {
                Text = Language.Instance.GetText("SETTINGS_MENU_APPINFO"),
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(OnButtonAppInfoAsync)
            });

            items.Add(new ToolbarItem {
                Text = Language.Instance.GetText("SETTINGS_MENU_SETTINGS"),
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(OnButtonSettingsAsync)
             });
            items.Add(new ToolbarItem {
                Text = Language.Instance.GetText("SETTINGS_MENU_CLEARCACHE"),
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(OnDeleteAllApps)
            });
        }

        /// <summary>
        /// Clears the cached applications, then fetches the list through the same path as start-up,
        /// so the grid is rebuilt and an application may be auto-opened.
        /// </summary>
        private async void OnDeleteAllApps()
        {
            ApplicationDataObj.ClearApplicationsCache();
             await PerformAppLoadingAsync();
        }

        private async void OnButtonSettingsAsync() {
            await Navigation.PushAsync(_pageNavigation.GetPage<ApplicationSettingsPage>());
        }

        /// <summary>
        /// Stops silently when no user is logged in. Push unregistration is attempted only when the
        /// network is reachable. Any exception is reported to App Center Crashes with app state
        /// details and is not rethrown.
        /// </summary>
        private async Task OnButtonLogoutClickedAsync(bool needsConfirmation) {
            if (needsConfirmation) {
                if (!await DisplayAlert(Language.Instance.GetText("LOGOUT"), Language.Instance.GetText("LOGOUT_QUESTION"), Language.Instance.GetText("OK"), Language.Instance.GetText("CANCEL"))) {
                    return;
                }
            }
            if (NorsaLixClient.GetCurrentUser() == null) {
                return;
            }
            IsInitialized = false;
            try {
                var notification = Resolver.Resolve<INetwork>();
                if (notification.InternetConnectionStatus() != NetworkStatus.NotReachable)
                {
                    CrossPushNotification.Current.UnregisterForPushNotifications();
                }
                NorsaLixClient.LogoutUser();

                // Loads a fresh ApplicationData instance to read the company's single sign-on
                // settings for the logout request.
                var appData = new ApplicationData();
                appData.Load();
                if (appData.CurrentCompany.TISClientId != null)
                {
                    WebView logoutWebView = new WebView();
                    // UrlEncode turns "/" into "%2F", so the request reads
                    // "{TISLogoutUrl}?client_id={TISClientId}&redirect_uri=%2F".
                    string encUrl = WebUtility.UrlEncode("/");
                    string parameters = $"client_id={appData.CurrentCompany.TISClientId}&redirect_uri={encUrl}";
                    string completeEndpointUrl = $"{appData.CurrentCompany.TISLogoutUrl}?{parameters}";
                    logoutWebView.Source = completeEndpointUrl;
                    await Navigation.PushAsync(new ContentPage
                    {
                        Content = logoutWebView
                    });
                    appData.SSOCredentials = null;
                }

                // Pops the top page, then queues the push of a LoginPage that has null for both
                // callbacks. The loop then removes the pages below the top one.
                await Navigation.PopAsync();
                LoginPage nextPage = _pageNavigation.GetPage<LoginPage>();
                nextPage.InitPage(null, null);
                Device.BeginInvokeOnMainThread(async () => {
                    await Navigation.PushAsync(nextPage);
                });
                for (int i = Navigation.NavigationStack.Count - 2; i >= 0; i--) {
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                }
            }
            catch (Exception e) {
                Crashes.TrackError(e, LoggingInformations.Instance.GetAppStateInformations(null, null));
            }
        }

        /// <summary>
        /// A reachability check that throws counts as unreachable, and the user gets the
        /// no-internet message. The previous popup content is saved so it can be restored if the
        /// fetch fails.
        /// </summary>
        private async void OnButtonReloadAppsAsync() {
            INetwork networkInfo = Resolver.Resolve<IDevice>().Network;
            bool isNetworkReachable = false;
            try {
                isNetworkReachable = await networkInfo.IsReachable(DefaultSettings.MasterServerHost, TimeSpan.FromSeconds(DefaultSettings.ReachibilityCheckTimeoutSeconds));
            }
            catch (Exception) {
            }
            if (!isNetworkReachable) {
                await DisplayAlert(Language.Instance.GetText("ERROR"), Language.Instance.GetText("ERROR_NO_INTERNET_CONNECTION"), Language.Instance.GetText("OK"));
                return;
            }
            View viewApplications = PopupLayout.Content;
            Content = CreateLoadingView();
            ApplicationsResponse response = await NorsaLixClient.GetApplicationsAsync(false);
            if (!response.IsError()) {
                ApplicationDataObj.ApplicationsInfo = new ApplicationsInfo { Applications = response.Applications, StartOptions = response.StartOptions };
                ApplicationDataObj.Save();
                // Rebuilds with image invalidation so changed icons are downloaded again, without
                // auto-opening an application.
                LoadApplications(false, true);
            }
            else {
                await DisplayAlert(Language.Instance.GetText("ERROR"), Loca.Get(response.GetErrorMessage()), Language.Instance.GetText("OK"));
                PopupLayout.Content = viewApplications;
            }
        }

        /// <summary>
        /// Clears the stored data and flushes the async cache before restarting the chain through
        /// CheckPreconditions, which asks for a company key if no current company remains.
        /// </summary>
        private async void ResetApp() {
            ApplicationDataObj.Clear();
            var cache = Resolver.Resolve<IAsyncSimpleCache>();
            await cache.FlushAllAsync();
            CheckPreconditions();
        }

        private async void OnButtonApplicationClicked(object sender, EventArgs e) {
            // CreateApplicationButton stores the application in the button's CommandParameter.
            LandaRialication application = (sender as Button).CommandParameter as LandaRialication;
            currentApp = application;
            await LoadApplication(application, true, true);
        }

        /// <summary>
        /// loadFromCache is passed to both the UI structure and device requests. Every outcome
        /// restores the saved popup content, and only success pushes an ApplicationPage.
        /// </summary>
        private async Task LoadApplication(LandaRialication application, bool hasBackButton, bool loadFromCache) {
            View viewApplications = PopupLayout.Content;
            Content = CreateLoadingView();
            UIStructureResponse uiStructureResponse = await NorsaLixClient.GetUIStructureAsync(application.Id, loadFromCache);

            if (!uiStructureResponse.IsError()) {
                AdditionalPermissionHandler additionalPermissionHandler = new AdditionalPermissionHandler(uiStructureResponse.UIBase);
                List<CrossPermission> additionalRequiredPermissions = additionalPermissionHandler.Handle();
                // && binds tighter than ||, so the application opens when no extra permissions are
                // needed, or when Location is the only one.
                if (additionalRequiredPermissions.Count == 0 || additionalRequiredPermissions.Count == 1 && additionalRequiredPermissions.Contains(CrossPermission.Location)) {
                    // A fresh load sets the global image invalidation flag while the page is
                    // built, and resets it after the push.
                    if (!loadFromCache) {
                        UITools.InvalidateImageCache = true;
                    }
                    UITools.IsLayoutOrientationPortrait = uiStructureResponse.UIBase.IsPortrait;
                    ListResponse<DeviceGroup> devicesResponse = await NorsaLixClient.GetDevicesAsync(application.Id, loadFromCache, true, false);


                    List<DeviceGroup> filteredDeviceGroups = null;
                    // We check here, wether we have to filter the returned devices
                    if (!devicesResponse.IsError() && uiStructureResponse.UIBase.DeviceSelection.Container != null) {
                        filteredDeviceGroups = devicesResponse.ResultList.Where(list => uiStructureResponse.UIBase.DeviceSelection.Container.DisplayedRootDeviceGroups.Contains(list.Id)).ToList();

                    } else {
                        filteredDeviceGroups = devicesResponse.ResultList;
    }

                    PopupLayout.Content = viewApplications;
                    // The two branches run the same steps and differ only in the device list: the
                    // filtered groups here, an empty list when the device fetch failed or produced
                    // no list.
                    if (filteredDeviceGroups != null && !devicesResponse.IsError()) {
                        ApplicationDataObj.InitSelectedDevice(uiStructureResponse.UIBase.DeviceSelection, application.Id, filteredDeviceGroups);
                        // Clears the reporting config and the messenger before the new application
                        // page is built.
                        Resolver.Resolve<GenericReportingConfigController>().Clear();
                        Resolver.Resolve<ReportingComponentsMessenger>().Clear();
                        // Reloads the persisted data after InitSelectedDevice, then sets
                        // CurrentApp and saves, in that order.
                        ApplicationDataObj.Load();
                        ApplicationDataObj.CurrentApp = application;
                        ApplicationDataObj.Save();
                        // The page receives the same filtered device list that the selection was
                        // initialised with.
                        ApplicationPage appPage = new ApplicationPage(application, uiStructureResponse.UIBase, OnButtonLogoutClickedAsync, LoadApplication, hasBackButton, filteredDeviceGroups);
                        appPage.InitPage();
                        await Navigation.PushAsync(appPage);
                        if (!loadFromCache) {
                            UITools.InvalidateImageCache = false;
                        }
                        UpdatePhoneId(application);
                    } else {
                        var noDevices = new List<DeviceGroup>();
                        ApplicationDataObj.InitSelectedDevice(uiStructureResponse.UIBase.DeviceSelection, application.Id, noDevices);
                        Resolver.Resolve<GenericReportingConfigController>().Clear();
                        Resolver.Resolve<ReportingComponentsMessenger>().Clear();
                        ApplicationDataObj.Load();
                        ApplicationDataObj.CurrentApp = application;
                        ApplicationDataObj.Save();
                        ApplicationPage appPage = new ApplicationPage(application, uiStructureResponse.UIBase, OnButtonLogoutClickedAsync, LoadApplication, hasBackButton, noDevices);
                        appPage.InitPage();
                        await Navigation.PushAsync(appPage);
                        if (!loadFromCache) {
                            UITools.InvalidateImageCache = false;
                        }
                        UpdatePhoneId(application);
                    }
                }
                else {
                    PopupLayout.Content = viewApplications;
                    // The application is not opened. After the dialog and the permission request,
                    // the user has to tap it again.
                    await RequestPermissions(additionalRequiredPermissions);
                }
            }
            else {
                PopupLayout.Content = viewApplications;
                // Deletes the cached UI structure file so the next attempt does not reuse it, then
                // shows the server's error.
                ClearUIStructureCache(application.Id);
                await DisplayAlert(Language.Instance.GetText("ERROR"), Loca.Get(uiStructureResponse.GetErrorMessage()), Language.Instance.GetText("OK"));
            }
        }

        private void ClearUIStructureCache(string appId) {
            // The file name is the MD5 hash of the prefix, application id and company key, so each
            // application and company pair has its own cache file.
            string fileName = MD5Core.GetHashString("cached_application_structure_" + appId + Resolver.Resolve<ApplicationData>().CurrentCompany.CompanyKey);
            Resolver.Resolve<IDataPersistenceService>().Delete(fileName);
        }

        private void UpdatePhoneId(LandaRialication application) {
            IKeyValueStoreService keyValueStore = Resolver.Resolve<IKeyValueStoreService>();
            // Concatenates the device's unique id and the application id, for example "dev1" +
            // "app7" gives "dev1app7", and stores it under the UrlPlaceholderPhoneId key.
            string phoneId = Resolver.Resolve<IDeviceInfosService>().GetUniqueDeviceId() + application.Id;
            keyValueStore.Save(DefaultSettings.UrlPlaceholderPhoneId, phoneId);
        }

        private async Task RequestPermissions(List<CrossPermission> permissions) {
            // Awaits the explanation dialog before the operating system's permission request is
            // made.
            await ShowPermissionsDialog(permissions);
            Resolver.Resolve<IDeviceSettingsService>().RequestPermissions(permissions.ToArray());
        }

        private async Task ShowPermissionsDialog(List<CrossPermission> permissions) {
            // LoadApplication only calls this with at least one permission, so permissions[0]
            // exists. When there are several, the single-permission text is replaced by the
            // generic message that lists them all.
            string TXT_MESSAGE = string.Format(Language.Instance.GetText("ADDITIONAL_PERMISSION_MESSAGE"), PermissionToText(permissions[0]));
            if (permissions.Count > 1) {
                TXT_MESSAGE = string.Format(Language.Instance.GetText("GENERIC_ADDITIONAL_PERMISSIONS_MESSAGE"), PermissionsToText(permissions));
            }

            string TXT_OK = Language.Instance.GetText("OK");

            await DisplayAlert(Language.Instance.GetText("ADDITIONAL_PERMISSION_TITLE"), TXT_MESSAGE, Language.Instance.GetText("OK"));
        }

        private string PermissionsToText(List<CrossPermission> permissions) {
            string result = "";
            // Joins the permission texts with ", ", for example Camera and Location give "<camera
            // text>, <location text>".
            for (int i = 0; i < permissions.Count; i++) {
                result += PermissionToText(permissions[i]);
                if (i < permissions.Count - 1) {
                    result += ", ";
                }
            }
            return result;
        }

        private string PermissionToText(CrossPermission permission) {
            // Builds the key from "PERMISSION" plus the upper-cased enum name, so Location looks
            // up "PERMISSIONLOCATION".
            return Language.Instance.GetText("PERMISSION" + permission.ToString().ToUpper());
        }

        /// <summary>
        /// Lays out one grid cell. For a 100×100 cell, the image and button sit at (10, 10) with
        /// size 80×80, and the name label fills the 80×10 band at (10, 90).
        /// </summary>
        private View CreateApplicationButton(LandaRialication application, Size size, bool invalidateImageCache) {

            var layout = new RelativeLayout();
            double marginX = size.Width * 0.1;
            double marginY = size.Height * 0.1;
            double width = size.Width * 0.8;
            double height = size.Height * 0.8;

            string imageUri = "";

            bool hasApplicationIconUrl = !string.IsNullOrWhiteSpace(application.IconUrl);

            // A custom icon takes priority over IconUrl. When both are empty, no image is added
            // and the button gets an opaque background.
            if (application.HasCustomIcon) {
                imageUri = application.CustomIconUrl;
            } else {
                if (hasApplicationIconUrl) {
                    imageUri = application.IconUrl;
                }
            }

            if (!string.IsNullOrWhiteSpace(imageUri)) {
                Uri imageSource = UITools.GetImageUri(imageUri);
                if (invalidateImageCache) {
                    // Remove the image from cache, so it will be freshly downloaded
                    ImageTools.RemoveCachEntry(imageSource.AbsoluteUri);
                }
                var image = new ImageViewBuilder(ImageSource.FromUri(imageSource)) { Aspect = Aspect.AspectFit }.Build();
                image.BackgroundColor = Color.FromHex(DefaultColors.ApplicationButtonBackground);
                layout.Children.Add(image, Constraint.Constant(marginX), Constraint.Constant(marginY), Constraint.Constant(width), Constraint.Constant(height));
            }

            // Add the Button
            Button button;
            layout.Children.Add(button = new Button {
                Text = string.Empty,
                TextColor = Color.FromHex(DefaultColors.ApplicationButtonText),
                BackgroundColor = (!string.IsNullOrWhiteSpace(imageUri) ? Color.Transparent : Color.FromHex(DefaultColors.ApplicationButtonBackground)),
                FontSize = DefaultFonts.Size,
                CommandParameter = application
            }, Constraint.Constant(marginX), Constraint.Constant(marginY), Constraint.Constant(width), Constraint.Constant(height));
            button.Clicked += OnButtonApplicationClicked;

            // Add the Label
            double labelMarginX = size.Width * 0.1;
            double labelMarginY = size.Height * 0.9;
            double labelWidth = size.Width * 0.8;
            double labelHeight = size.Height * 0.1;
            layout.Children.Add(new Label {
                Text = application.Name,
                TextColor = Color.FromHex(DefaultColors.ApplicationButtonText),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            }, Constraint.Constant(labelMarginX), Constraint.Constant(labelMarginY), Constraint.Constant(labelWidth), Constraint.Constant(labelHeight));

            // Requests the full cell size so the grid's Auto-sized columns and rows take the
            // button size.
            ContentView contentView = new ContentView {
                WidthRequest = size.Width,
                HeightRequest = size.Height,
                Content = layout
            };

            return contentView;
        }
    }
}
