/*
 * Builds the onboarding screen for adding devices. A picker lists onboarding types, and each type
 * maps to one or more input layouts that are built once and reused; scan and reload buttons sit
 * beside it. Device identities reach these layouts in two ways: a scanned code, whose
 * comma-separated fields GetProcessScannerResultView parses, or typed values that must pass the
 * trailing check-digit test in ProcessCRCEntry. A verified entry is locked by disabling it, and
 * the connect, location and done handlers then save DeviceRecord entries through the component
 * service and push follow-up pages. Setup data (configuration, certificates, device setup) is
 * checked and synced through ISynchService, and every layout lives in _selection, whose last child
 * is the area swapped when the picker changes.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using System;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.DTOs;

using NorsaLix.BaseKit.Views.OnBoarding;
using NorsaLix.BaseKit.Views.OnBoarding.Controls;
using System.Linq;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Language;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    /// <summary>
    /// Screen component bound to an AddDeviceContainer, which supplies colors, the offered
    /// onboarding types, the device group and the component id used when saving records.
    /// </summary>
    public class AddDeviceView : ComponentView<AddDeviceContainer, AddDeviceResponse, IOnBoardingComponentService>
    {
        #region Start Page Controls

        /// <summary>
        /// Intro text shown above the picker.
        /// </summary>
        private OnBoardingLabel _lblInfoText;
        /// <summary>
        /// Busy indicator inside the gateway Wi-Fi layout, driven by ConnectGatewayDevice.
        /// CreateStartView builds at most one gateway layout, so this refers to that layout's
        /// indicator.
        /// </summary>
        private ActivityIndicator _indi;
        /// <summary>
        /// Root stack holding the intro label, the picker and, as its last child, the swappable
        /// area for the selected onboarding type.
        /// </summary>
        private OnBoardingStackLayout _selection;
        /// <summary>
        /// Lists the translated option labels. Its selected text is the key looked up in
        /// _selectionDict.
        /// </summary>
        private Picker _devicTypePicker;

        private OnBoardingButton _btnScanCodeButton;
        private OnBoardingButton _reloadDataButton;
        /// <summary>
        /// Shown only while a reload started from the reload button is running.
        /// </summary>
        private ActivityIndicator _activityIndicator;

        private ScrollView _parent;

        #endregion Start Page Controls

        /// <summary>
        /// Maps each translated picker label to the layouts shown for it, in display order. A
        /// feeder can appear under several keys; the main-device feeder, for example, is shared by
        /// the main, combined Wi-Fi and combined SIM options. Data a scan writes into it is
        /// therefore visible in each of those options.
        /// </summary>
        private Dictionary<string, List<LayoutFeeder<DeviceRecord>>> _selectionDict;
        /// <summary>
        /// Pull-to-refresh element that runs ForceReload. Its pullable content is the same scroll
        /// view that CreateStartView returns.
        /// </summary>
        private Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh _refreshingElement;
        private ICodeScannerService codeScannerService;

        /// <summary>
        /// Resolved from the XLabs IoC container on first access and then cached. If resolution
        /// yields null, it is tried again on the next access.
        /// </summary>
        protected ICodeScannerService CodeScannerService
        {
            get
            {
                if (codeScannerService == null)
                {
                    codeScannerService = XLabs.Ioc.Resolver.Resolve<ICodeScannerService>();
                }
                return codeScannerService;
            }
        }

        private ISynchService syncService;

        /// <summary>
        /// Lazily resolved and cached in the same way as CodeScannerService. InitComponent may
        /// register the onboarding component service under this interface.
        /// </summary>
        protected ISynchService SyncService
        {
            get
            {
                if (syncService == null)
                {
                    syncService = XLabs.Ioc.Resolver.Resolve<ISynchService>();
                }
                return syncService;
            }
        }

        /// <summary>
        /// Runs the setup-availability check synchronously, so construction blocks until it
        /// finishes. When any of the three setup types is out of date, a forced LoadData also runs
        /// before the constructor returns.
        /// </summary>
        public AddDeviceView(AddDeviceContainer container) : base(container)
        {
            XLabs.Ioc.Resolver.Resolve<IWifiService>().GrantAccess();

            if (Container.Fields != null)
            {
                // Fields are passed to ViewService only when the container provides them.
                ViewService.Instance.LoadProperties(Container.Fields);
            }

            var available = AsyncHelper.RunSync<bool>(() => this.CheckSetupAvailable());
            if (!available)
            {
                AsyncHelper.RunSync(async () => await LoadData(true));
            }
        }

        /// <summary>
        /// When no IOnBoardingComponentService is registered yet, registers one new
        /// OnBoardingComponentService instance under both IOnBoardingComponentService and
        /// ISynchService, so component and sync calls reach the same object. That instance's
        /// InitComponent is called before the base implementation runs.
        /// </summary>
        protected override IOnBoardingComponentService InitComponent()
        {
            if (XLabs.Ioc.Resolver.Resolve<IOnBoardingComponentService>() == null)
            {
                var service = new NorsaLix.BaseKit.Services.Impl.OnBoardingComponentService();
                XLabs.Ioc.Resolver.Resolve<XLabs.Ioc.SimpleContainer>().Register<IOnBoardingComponentService>(service);
                XLabs.Ioc.Resolver.Resolve<IOnBoardingComponentService>().InitComponent();

                XLabs.Ioc.Resolver.Resolve<XLabs.Ioc.SimpleContainer>().Register<ISynchService>(service);
            }

            return base.InitComponent();
        }

        /// <summary>
        /// Creates the shared controls that CreateStartView and CreateSelectionView place into
        /// layouts, then returns the start view. _selectionDict must exist before CreateStartView,
        /// because CreateStartView fills it.
        /// </summary>
        protected override View OnCreateUIStructure(AddDeviceContainer container)
        {
            _parent = new ScrollView();

            _refreshingElement = new Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh
            {
                IsRefreshing = false,
                PullingThreshold = 100,
                RefreshContentHeight = 30,
                RefreshContentThreshold = 30,
                RefreshContentWidth = 30,
                ProgressStrokeColor = Xamarin.Forms.Color.FromHex(DefaultColors.ActivityIndicator)
            };
            // Pulling runs a full resync through ForceReload.
            _refreshingElement.Refreshing += _refreshingElement_Refreshing;
            _refreshingElement.IsEnabled = true;
            _refreshingElement.IsVisible = true;
            _refreshingElement.PullableContent = _parent;

            // The start page's scan button uses the same handler as the scan buttons inside the
            // device layouts.
            _btnScanCodeButton = new OnBoardingButton(container) { Text = _languageService.GetText("InitPageScan") };
            _btnScanCodeButton.Clicked += BtnScanCode_Clicked;

            _reloadDataButton = new OnBoardingButton(container) { Text = _languageService.GetText("InitPageReload") };
            _reloadDataButton.Clicked += _reloadData_Clicked;

            _activityIndicator = new ActivityIndicator { Color = Xamarin.Forms.Color.FromHex(DefaultColors.ActivityIndicator), IsVisible = false };

            _selectionDict = new Dictionary<string, List<LayoutFeeder<DeviceRecord>>>();
            return CreateStartView();
        }

        #region StartPage

        /// <summary>
        /// Turns the container's onboarding types into picker entries and their layouts. Each
        /// feeder is created at most once and then shared between options. A label is added only
        /// once, and only when its translation is non-empty, so empty or duplicate translations
        /// drop the option. The first picker entry is always the select entry, whose layout offers
        /// scan and reload.
        /// </summary>
        private Layout CreateStartView()
        {
            _lblInfoText = new OnBoardingLabel(Container)
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                Margin = new Thickness(0, 20)
            };
            _lblInfoText.Text = _languageService.GetText("InitPageInfoText");
            _devicTypePicker = new Picker() { TextColor = Xamarin.Forms.Color.FromHex(Container.TextColor) };

            var coeffs = Container.AvailableDeviceTypes;
            List<string> pickerItems = new List<string>();

            LayoutFeeder<DeviceRecord> selectionFeeder = new LayoutFeeder<DeviceRecord>();
            LayoutFeeder<DeviceRecord> gatewayOnBoardingFeeder = null;
            LayoutFeeder<DeviceRecord> mainDeviceGatewayFeeder = null;
            LayoutFeeder<DeviceRecord> mainDeviceFeeder = null;

            selectionFeeder.Current = CreateSelectionView();

            // This key and the first picker item use the same text, so picker index 0 maps back to
            // the selection layout.
            _selectionDict.Add(_languageService.GetText("InitPageSelect"), new List<LayoutFeeder<DeviceRecord>> { selectionFeeder });

            pickerItems.Add(_languageService.GetText("InitPageSelect"));

            if (coeffs == null)
            {
                coeffs = new List<AddDeviceContainer.AvailableOnboardingType>();
            }

            // When no types are configured, all five options are offered in this order.
            if (!coeffs.Any())
            {
                coeffs.Add(AddDeviceContainer.AvailableOnboardingType.WIFI_GW);
                coeffs.Add(AddDeviceContainer.AvailableOnboardingType.SIM_GW);
                coeffs.Add(AddDeviceContainer.AvailableOnboardingType.MAIN);
                coeffs.Add(AddDeviceContainer.AvailableOnboardingType.COMBINED_WIFI);
                coeffs.Add(AddDeviceContainer.AvailableOnboardingType.COMBINED_SIM);
            }

            foreach (var coeff in coeffs)
            {
                if (coeff == AddDeviceContainer.AvailableOnboardingType.WIFI_GW)
                {
                    #region OnBoardingWifiView

                    // The Wi-Fi gateway feeder is shared with COMBINED_WIFI. It is built here only
                    // if that case has not already created it.
                    if (gatewayOnBoardingFeeder == null)
                    {
                        gatewayOnBoardingFeeder = new LayoutFeeder<DeviceRecord>();
                        gatewayOnBoardingFeeder.Current = CreateGatewayOnBoardingView(gatewayOnBoardingFeeder);
                    }
                    if (!_selectionDict.ContainsKey(_languageService.GetText("InitPageGateway")) && !String.IsNullOrEmpty(_languageService.GetText("InitPageGateway")))
                    {
                        _selectionDict[_languageService.GetText("InitPageGateway")] = new List<LayoutFeeder<DeviceRecord>> { gatewayOnBoardingFeeder };
                        pickerItems.Add(_languageService.GetText("InitPageGateway"));
                    }

                    #endregion OnBoardingWifiView
                }
                else if (coeff == AddDeviceContainer.AvailableOnboardingType.SIM_GW)
                {
                    #region OnBoardingGatewayView

                    // Passing true builds the SIM-gateway variant of the id layout, which has no
                    // location button.
                    if (mainDeviceGatewayFeeder == null)
                    {
                        mainDeviceGatewayFeeder = new LayoutFeeder<DeviceRecord>();
                        mainDeviceGatewayFeeder.Current = CreateMainDeviceOnBoardingView(true, mainDeviceGatewayFeeder);
                    }
                    if (!_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewaySim")) && !String.IsNullOrEmpty(_languageService.GetText("InitPageGatewaySim")))
                    {
                        _selectionDict[_languageService.GetText("InitPageGatewaySim")] = new List<LayoutFeeder<DeviceRecord>> { mainDeviceGatewayFeeder };
                        pickerItems.Add(_languageService.GetText("InitPageGatewaySim"));
                    }

                    #endregion OnBoardingGatewayView
                }
                else if (coeff == AddDeviceContainer.AvailableOnboardingType.MAIN)
                {
                    #region OnBoardingMainDeviceView

                    if (mainDeviceFeeder == null)
                    {
                        mainDeviceFeeder = new LayoutFeeder<DeviceRecord>();
                        mainDeviceFeeder.Current = CreateMainDeviceOnBoardingView(false, mainDeviceFeeder);
                    }
                    if (!_selectionDict.ContainsKey(_languageService.GetText("InitPageMainDevice")) && !String.IsNullOrEmpty(_languageService.GetText("InitPageMainDevice")))
                    {
                        _selectionDict[_languageService.GetText("InitPageMainDevice")] = new List<LayoutFeeder<DeviceRecord>> { mainDeviceFeeder };
                        pickerItems.Add(_languageService.GetText("InitPageMainDevice"));
                    }

                    #endregion OnBoardingMainDeviceView
                }
                else if (coeff == AddDeviceContainer.AvailableOnboardingType.COMBINED_WIFI)
                {
                    #region OnBoardingWifiView

                    if (gatewayOnBoardingFeeder == null)
                    {
                        gatewayOnBoardingFeeder = new LayoutFeeder<DeviceRecord>();
                        gatewayOnBoardingFeeder.Current = CreateGatewayOnBoardingView(gatewayOnBoardingFeeder);
                    }

                    if (mainDeviceFeeder == null)
                    {
                        mainDeviceFeeder = new LayoutFeeder<DeviceRecord>();
                        mainDeviceFeeder.Current = CreateMainDeviceOnBoardingView(false, mainDeviceFeeder);
                    }

                    // The combined option lists the gateway layout first and the main-device
                    // layout second. GetProcessScannerResultView relies on this order when it
                    // fills entries [0] and [1].
                    if (!_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewayMainDevice")) && !String.IsNullOrEmpty(_languageService.GetText("InitPageGatewayMainDevice")))
                    {
                        _selectionDict[_languageService.GetText("InitPageGatewayMainDevice")] = new List<LayoutFeeder<DeviceRecord>> { gatewayOnBoardingFeeder, mainDeviceFeeder };
                        pickerItems.Add(_languageService.GetText("InitPageGatewayMainDevice"));
                    }
                    #endregion OnBoardingWifiView
                }
                else if (coeff == AddDeviceContainer.AvailableOnboardingType.COMBINED_SIM)
                {
                    #region OnBoardingGatewayView

                    if (mainDeviceGatewayFeeder == null)
                    {
                        mainDeviceGatewayFeeder = new LayoutFeeder<DeviceRecord>();
                        mainDeviceGatewayFeeder.Current = CreateMainDeviceOnBoardingView(true, mainDeviceGatewayFeeder);
                    }
                    if (mainDeviceFeeder == null)
                    {
                        mainDeviceFeeder = new LayoutFeeder<DeviceRecord>();
                        mainDeviceFeeder.Current = CreateMainDeviceOnBoardingView(false, mainDeviceFeeder);
                    }

                    if (!_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewaySimMainDevice")) && !String.IsNullOrEmpty(_languageService.GetText("InitPageGatewaySimMainDevice")))
                    {
                        _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")] = new List<LayoutFeeder<DeviceRecord>> { mainDeviceGatewayFeeder, mainDeviceFeeder };
                        pickerItems.Add(_languageService.GetText("InitPageGatewaySimMainDevice"));
                    }
                    #endregion OnBoardingGatewayView
                }
            }

            _devicTypePicker.ItemsSource = pickerItems;
            // The selection is set before the handler is attached, so this initial choice does not
            // trigger a layout swap. The selection layout is added by hand below instead.
            _devicTypePicker.SelectedItem = _devicTypePicker.ItemsSource[0];
            _devicTypePicker.SelectedIndexChanged += Picker_SelectedIndexChanged;

            _selection = new OnBoardingStackLayout(Container)
            {
                Padding = new Thickness(20, 5, 20, 5),
                BackgroundColor = Xamarin.Forms.Color.FromHex(Container.BackgroundColor)
            };

            _selection.Children.Add(_lblInfoText);
            _selection.Children.Add(_devicTypePicker);
            // Must stay the last child, since the picker handler and the manual-connect flow
            // replace _selection's last child.
            _selection.Children.Add(selectionFeeder.Current);
            _parent.Content = _selection;

            return _parent;
        }

        /// <summary>
        /// Shared reload indicator, the "or" label and the start page's scan and reload buttons,
        /// stacked in that order.
        /// </summary>
        private Layout CreateSelectionView()
        {
            StackLayout selectionLayout = new StackLayout();

            OnBoardingLabel lblOptionsOr = new OnBoardingLabel(Container)
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                Margin = new Thickness(0, 20),
                Text = _languageService.GetText("InitPageOr")
            };

            selectionLayout.Children.Add(_activityIndicator);
            selectionLayout.Children.Add(lblOptionsOr);
            selectionLayout.Children.Add(_btnScanCodeButton);
            selectionLayout.Children.Add(_reloadDataButton);

            return selectionLayout;
        }
        #endregion StartPage

        #region Wifi based Controls and Workflow

        /// <summary>
        /// Builds SSID and password inputs with scan, connect and manual-connect buttons. Both
        /// entries are registered with the feeder under the keys "InitPageSsid" and "pwd", the same
        /// keys GetProcessScannerResultView uses when it pushes scanned values into them. Pressing
        /// Enter in either entry runs the check-digit test at once.
        /// </summary>
        public Xamarin.Forms.Layout CreateGatewayOnBoardingView(LayoutFeeder<DeviceRecord> _gatewayWifi)
        {
            _indi = new ActivityIndicator { HorizontalOptions = LayoutOptions.CenterAndExpand, Color = Xamarin.Forms.Color.FromHex(DefaultColors.ActivityIndicator) };
            StackLayout vStackLayout = new StackLayout { Padding = new Thickness(5, 10, 0, 0), BackgroundColor = Xamarin.Forms.Color.FromHex(Container.BackgroundColor) };

            OnBoardingLabel lblSSID = new OnBoardingLabel(Container) { Text = _languageService.GetText("InitPageSsid") };
            OnBoardingTextBox txtSSID = new OnBoardingTextBox(Container);
            OnBoardingLabel lblPwd = new OnBoardingLabel(Container);
            OnBoardingTextBox txtPwd = new OnBoardingTextBox(Container);

            var txtSSIDEntry = (Entry)txtSSID.InputView;
            var txtPwdEntry = (Entry)txtPwd.InputView;
            txtPwdEntry.Completed += Gateway_PW_Completed;
            txtSSIDEntry.Completed += Gateway_SSID_Completed;

            _gatewayWifi.SetChildren(new Dictionary<string, Entry> { { "InitPageSsid", txtSSIDEntry }, { "pwd", txtPwdEntry } });

            lblPwd.Text = _languageService.GetText("InitPagePassword");

            OnBoardingButton btnGatewaySetupScanCode = new OnBoardingButton(Container)
            {
                Text = _languageService.GetText("InitPageScan"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnGatewaySetupScanCode.Clicked += BtnScanCode_Clicked;

            StackLayout hStackLabelsLayout = new StackLayout();

            OnBoardingButton btnManConnect = new OnBoardingButton(Container)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = _languageService.GetText("InitPageManConnect")
            };

            // Manual connect checks only the SSID, then swaps in the instructions for joining the
            // network by hand.
            btnManConnect.Clicked += async (o, e) =>
            {
                if (await ConnectButtonVerification(txtSSIDEntry))
                {
                    ConnectGatewayDeviceManually(txtSSIDEntry, txtPwdEntry);
                }
            };

            OnBoardingButton btnConnect = new OnBoardingButton(Container)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = _languageService.GetText("InitPageConnect")
            };

            btnConnect.Clicked += async (o, e) =>
            {
                if (await ConnectButtonVerification(txtSSIDEntry, txtPwdEntry))
                {//if we are in the combined flow
                    // A non-null record means a scan has already filled this feeder.
                    if (_gatewayWifi.Record != null)
                    {
                        await ConnectGatewayDevice(txtSSIDEntry, txtPwdEntry);
                    }
                    else
                    {//we are in single device flow
                        // In the single-device flow no scanned record exists yet, so a
                        // scanner-style package is built from the typed values: field 1 sensor
                        // type, field 2 the last 8 characters as device id, field 3 left empty and
                        // the typed password restored afterwards. This fills the record the same
                        // way a scan would.
                        var typedPwd = txtPwdEntry.Text;
                        await EvaluateExpression(string.Concat("1" + ExtractSensorTypeFromSSID(txtSSIDEntry.Text) + ",2" + ExtractDeviceIdFromSSID(txtSSIDEntry.Text) + ",3"));
                        txtPwdEntry.Text = typedPwd;
                        await ConnectGatewayDevice(txtSSIDEntry, txtPwdEntry);
                    }
                }
            };

            hStackLabelsLayout.Children.Add(lblSSID);
            hStackLabelsLayout.Children.Add(txtSSID);
            hStackLabelsLayout.Children.Add(lblPwd);
            hStackLabelsLayout.Children.Add(txtPwd);

            StackLayout hStackButtonLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            hStackButtonLayout.Children.Add(btnGatewaySetupScanCode);
            hStackButtonLayout.Children.Add(btnConnect);

            var hStackLayout2 = hStackButtonLayout;

            hStackLabelsLayout.Children.Add(hStackLayout2);

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(hStackLabelsLayout);
            stackLayout.Children.Add(btnManConnect);
            stackLayout.Children.Add(_indi);

            vStackLayout.Children.Add(stackLayout);

            return vStackLayout;
        }

        /// <summary>
        /// Verifies the entries before a connect. Each entry that is still enabled must pass
        /// ProcessCRCEntry, which disables it on success, so an entry that reached this point
        /// disabled counts as verified. With the entries verified, the setup data must be current:
        /// one forced LoadData is tried, and if the setup is still missing the user is told. The
        /// SSID must also be non-empty. The wrong-credentials alert appears when either entry is
        /// still enabled after these steps.
        /// </summary>
        private async Task<bool> ConnectButtonVerification(Entry txtSSID, Entry txtPwd = null)
        {
            if (txtSSID.IsEnabled)
            {
                if (!ProcessCRCEntry(txtSSID, Language.Language.Instance.GetText("InitPageSsid")))
                {
                    return false;
                }
            }

            if (txtPwd != null && txtPwd.IsEnabled)
            {
                if (!ProcessCRCEntry(txtPwd, Language.Language.Instance.GetText("InitPagePassword")))
                {
                    return false;
                }
            }

            if (!txtSSID.IsEnabled)
            {
                if (txtPwd == null || !txtPwd.IsEnabled)
                {
                    if (!await CheckSetupAvailable())
                    {
                        await LoadData(true);
                        if (!await CheckSetupAvailable())
                        {
                            await Navigation.NavigationStack.Last().DisplayAlert(Language.Language.Instance.GetText("InitPageMsgTitleInfo"), Language.Language.Instance.GetText("InitPageSetupNotLoaded"), Language.Language.Instance.GetText("InitPageMsgOK"));
                            return false;
                        }
                    }

                    // The password is not in this list, so an empty password is accepted.
                    List<Entry> items = new List<Entry> { txtSSID };

                    if (!ValidateRequiredEntries(ref items))
                    {
                        return false;
                    }

                    return true;
                }
            }
            DisplayAlert(Language.Language.Instance.GetText("InitPageMsgTitleInfo"), Language.Language.Instance.GetText("InitPageWrongCreds"), Language.Language.Instance.GetText("InitPageMsgOK"));
            return false;
        }

        private void Gateway_SSID_Completed(object sender, EventArgs e)
        {
            ProcessCRCEntry((Entry)sender, _languageService.GetText("InitPageSsid"));
        }

        private void Gateway_PW_Completed(object sender, EventArgs e)
        {
            ProcessCRCEntry((Entry)sender, _languageService.GetText("InitPagePassword"));
        }

        /// <summary>
        /// The last character of the input is a check digit. The checksum is computed over the
        /// rest, and only the last decimal digit of its result is compared. For example, if the
        /// rest were "GW1234" and the checksum came back as 47, then "GW12347" would match because
        /// '7' equals '7'; the entry becomes "GW1234" and is disabled so it cannot be re-checked.
        /// Inputs that are null, shorter than 2 characters or already disabled return false with no
        /// alert. A mismatch shows the source name and the computed checksum.
        /// </summary>
        private bool ProcessCRCEntry(Entry crcInputBox, string translatedSourceName)
        {
            if (!crcInputBox.IsEnabled)
                return false;
            string text = crcInputBox.Text;

            if (text == null || text.Length < 2)
                return false;

            int crc = SimpleCRC.GetChecksum_DigitCode128(text.Remove(text.Length - 1, 1));
            if (crc.ToString().Last() == text.Last())
            {
                crcInputBox.Text = text.Remove(text.Length - 1, 1);
                crcInputBox.IsEnabled = false;

                return true;
            }
            DisplayAlert(_languageService.GetText("InitPageError"), string.Format(_languageService.GetText("InitPageEnteredCodeWrong"), translatedSourceName, crc), _languageService.GetText("InitPageMsgOK"));
            crcInputBox.IsEnabled = true;

            return false;
        }

        /// <summary>
        /// Returns false only for null input or for a comma-separated package that
        /// GetProcessScannerResultView rejects. Any other non-null text without a comma returns
        /// true without changing anything.
        /// </summary>
        private async Task<bool> EvaluateExpression(string expression)
        {
            if (expression == null)
            {
                return false;
            }
            //here we switch depenting on the separator
            if (expression.Contains(','))
            {//after the device package
                try
                {
                    GetProcessScannerResultView(expression, ',', _selection.Children[_selection.Children.Count - 1]); //there is always labve as last elment on view
                    return true;
                }
                catch (ScannerException)
                {
                    // A ScannerException means a repeated field key or an unrecognized set of
                    // keys.
                    await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("InitPageError"), _languageService.GetText("InitPageDeviceTypeNotSupported"), _languageService.GetText("InitPageMsgOK"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handles an alternative code made of ';'-separated "key@value" pairs. The first pair
        /// whose key is SERNR and which has exactly two parts gives a serial number. Two ids are
        /// formed by prefixing that serial with fixed strings: one for the gateway and one for the
        /// main device. The combined SIM option is then selected and both of its feeders are
        /// filled. It returns true even when that option is not offered and nothing is filled; with
        /// no SERNR pair it returns false.
        /// </summary>
        private bool EvaluateMibedorExpression(string expression)
        {
            if (expression == null)
            {
                return false;
            }
            var values = expression.Split(';');
            foreach (var value in values)
            {
                var vals = value.Split('@');
                if (vals != null && vals.Count() == 2 && vals[0] == "SERNR")
                {
                    string serNumber = vals[1];
                    var gatewayName = "AMIOT368"+serNumber;
                    var mainDevice = "AMV3TCU"+serNumber;
                    _devicTypePicker.SelectedItem = _languageService.GetText("InitPageGatewaySimMainDevice");
                    if (_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewaySimMainDevice")))
                    {
                        _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][0].Record = new DeviceRecord() { ID = gatewayName, SensorName = gatewayName, Type = SensorType.Gateway };
                        _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][0].PutData(new Dictionary<string, string> { { "InitPageId", gatewayName } });

                        _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][1].Record = new DeviceRecord() { ID = mainDevice, SensorName = mainDevice, Type = SensorType.MainDevice };
                        _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][1].PutData(new Dictionary<string, string> { { "InitPageId", mainDevice } });
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at the first entry that is null or empty, marks it with a red required placeholder
        /// and returns false. Entries after it are not marked.
        /// </summary>
        private bool ValidateRequiredEntries(ref List<Entry> entires)
        {
            foreach (var item in entires)
            {
                if (String.IsNullOrEmpty(item.Text))
                {
                    item.Placeholder = _languageService.GetText("InitPageInputRequired");
                    item.PlaceholderColor = Xamarin.Forms.Color.Red;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the last 8 characters as the device id. For example, "GATEWAY12345678" gives
        /// "12345678"; an input shorter than 8, such as "ABC", gives "".
        /// </summary>
        private string ExtractDeviceIdFromSSID(string ssid)
        {
            int DeviceUUIDLength = 8;

            if (ssid.Length < DeviceUUIDLength)
                return "";
            else
                return ssid.Substring(ssid.Length - DeviceUUIDLength);
        }

        /// <summary>
        /// Counterpart of ExtractDeviceIdFromSSID: returns everything before the last 8 characters.
        /// "GATEWAY12345678" gives "GATEWAY"; an input shorter than 8 is returned whole, so "ABC"
        /// gives "ABC".
        /// </summary>
        private string ExtractSensorTypeFromSSID(string ssid)
        {
            int DeviceUUIDLength = 8;

            if (ssid.Length < DeviceUUIDLength)
                return ssid;
            else
                return ssid.Substring(0, ssid.Length - DeviceUUIDLength);
        }

        /// <summary>
        /// Replaces the swappable area with instructions and a continue button. Continuing works
        /// only after the device itself has joined the typed network, which IsConnectedToWifi
        /// checks using the SSID and password.
        /// </summary>
        private void ConnectGatewayDeviceManually(Entry txtSSID, Entry txtPwd)
        {
            _selection.Children.RemoveAt(_selection.Children.Count - 1);
            StackLayout reconnectLayout = new StackLayout();
            reconnectLayout.Padding = new Thickness(5, 10, 0, 0);
            reconnectLayout.BackgroundColor = Xamarin.Forms.Color.FromHex(Container.BackgroundColor);
            OnBoardingLabel descLbl = new OnBoardingLabel(Container) { Text = _languageService.GetText("InitPageManDescription") };
            descLbl.Margin = new Thickness(10, 10, 10, 50);
            OnBoardingButton btnContManConnect = new OnBoardingButton(Container)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = _languageService.GetText("InitPageContinue")
            };

            btnContManConnect.Clicked += async (o, e) =>
            {
                //first we have to check if the wifi is the ssid
                if (!XLabs.Ioc.Resolver.Resolve<IWifiService>().IsConnectedToWifi(txtSSID.Text, txtPwd.Text))
                {
                    await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("SetupPageMsgTitleNotConnected"), string.Format(_languageService.GetText("SetupPageMsgNotConnected"), txtSSID.Text), _languageService.GetText("InitPageMsgOK"));
                    return;
                }
                else
                {
                    // Swaps the manual instructions back for the selected type's layouts before
                    // moving on to the setup page.
                    _selection.Children.RemoveAt(_selection.Children.Count - 1);
                    var restoredLayout = new StackLayout();
                    _selectionDict[_devicTypePicker.SelectedItem.ToString()].ForEach(x => restoredLayout.Children.Add(x.Current));
                    _selection.Children.Add(restoredLayout);
                    // A null record is passed, so a new gateway record is always created, with the
                    // password stored as OtherData.
                    var gateway = SaveDevice(txtSSID.Text, SensorType.Gateway, null, txtPwd.Text);
                    await Navigation.PushAsync(new WifiSetupPage(Container, gateway));
                }
            };

            reconnectLayout.Children.Add(descLbl);
            reconnectLayout.Children.Add(btnContManConnect);
            _selection.Children.Add(reconnectLayout);
            reconnectLayout.Focus();
        }

        /// <summary>
        /// Starts the busy indicator and asks the Wi-Fi service to connect. The result arrives in
        /// the callback: on success a new gateway record with the password is saved and the Wi-Fi
        /// setup page is pushed. On failure an alert shows, with any reason the service gives
        /// appended on its own line. Navigation and alerts are marshalled to the main thread,
        /// whichever thread the callback runs on.
        /// </summary>
        private async Task ConnectGatewayDevice(Entry txtSSID, Entry txtPwd)
        {
            _indi.IsEnabled = true;
            _indi.IsRunning = true;
            _indi.BindingContext = this;
            await XLabs.Ioc.Resolver.Resolve<IWifiService>().Connect(txtSSID.Text, txtPwd.Text, (bool isConnected, string reason) =>
            {
                if (isConnected)
                {
                    var device = SaveDevice(txtSSID.Text, SensorType.Gateway, null, txtPwd.Text);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new WifiSetupPage(Container, device));
                    });
                }
                else
                {
                    string displayMessage = _languageService.GetText("InitPageMsgWifiNotConnected");
                    if (!string.IsNullOrEmpty(reason))
                    {
                        displayMessage = displayMessage + "\n" + reason;
                    }
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("InitPageMsgTitleInfo"), displayMessage, _languageService.GetText("InitPageMsgOK"));
                    });
                }

                // Runs after either branch, so the indicator stops on success and on failure
                // alike.
                _indi.IsEnabled = false;
                _indi.IsRunning = false;
            });
        }

        #endregion Wifi based Controls and Workflow

        #region Main Device Controls and Workflow

        /// <summary>
        /// Builds the id input for a main device, or for a SIM gateway when simCardGateway is true.
        /// The entry is registered under "InitPageId", the key scans use to fill it. Only the
        /// main-device variant gets the location button.
        /// </summary>
        private Xamarin.Forms.Layout CreateMainDeviceOnBoardingView(bool simCardGateway, LayoutFeeder<DeviceRecord> _deviceView)
        {
            StackLayout vStackLayout = new StackLayout { Padding = new Thickness(5, 0, 0, 0), VerticalOptions = LayoutOptions.FillAndExpand };
            OnBoardingLabel lblId = new OnBoardingLabel(Container) { Text = _languageService.GetText("InitPageId") };
            OnBoardingTextBox txtId = new OnBoardingTextBox(Container);

            _deviceView.SetChildren(new Dictionary<string, Entry> { { "InitPageId", (Entry)txtId.InputView } });
            OnBoardingButton btnScanCode = new OnBoardingButton(Container)
            {
                Text = _languageService.GetText("InitPageScan"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnScanCode.Clicked += BtnScanCode_Clicked;

            Label locationLabel = new OnBoardingLabel(Container) { Text = _languageService.GetText("LocationSelectionSelectedLocation") };
            Label locationText = new OnBoardingLabel(Container) { Text = "" };
            StackLayout locationStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            locationStackLayout.Children.Add(locationLabel);
            locationStackLayout.Children.Add(locationText);
            OnBoardingButton btnLocationSelection = new OnBoardingButton(Container);
            if (!simCardGateway)
            {
                btnLocationSelection.IsVisible = true;
                btnLocationSelection.Text = _languageService.GetText("InitPageLocations");

                // The id must pass the check-digit test, or already be locked, before a location
                // can be chosen. A blank id shows the wrong-credentials alert.
                btnLocationSelection.Clicked += async (o, e) =>
                {
                    if (((Entry)txtId.InputView).IsEnabled)
                    {
                        if (!string.IsNullOrWhiteSpace(((Entry)txtId.InputView).Text))
                        {
                            if (!ProcessCRCEntry((Entry)txtId.InputView, Language.Language.Instance.GetText("InitPageMainDevice")))
                            {
                                return;
                            }
                        }
                        else
                        {
                            DisplayAlert(Language.Language.Instance.GetText("InitPageMsgTitleInfo"), Language.Language.Instance.GetText("InitPageWrongCreds"), Language.Language.Instance.GetText("InitPageMsgOK"));
                            return;
                        }
                    }

                    if (((Entry)txtId.InputView).IsEnabled == false)
                    {
                        if (!string.IsNullOrEmpty(((Entry)txtId.InputView).Text))
                        {
                            // Reuses the feeder's scanned record when its ID matches the entered
                            // id; otherwise a new main-device record is made. The result is stored
                            // back in the feeder so later steps use the same record.
                            var device = SaveDevice(((Entry)txtId.InputView).Text, SensorType.MainDevice, _deviceView.Record);
                            _deviceView.Record = device;
                            // Callback for the location page that shows the chosen name next to
                            // the location label.
                            var preSelect = new Func<string, bool>((deviceName) =>
                            {
                                locationText.Text = deviceName;
                                return true;
                            });

                            await Navigation.PushAsync(new LocationSelectionPage(Container, device, preSelect));
                        }
                    }
                    else
                    {
                        DisplayAlert(Language.Language.Instance.GetText("InitPageMsgTitleInfo"), Language.Language.Instance.GetText("InitPageWrongCreds"), Language.Language.Instance.GetText("InitPageMsgOK"));
                    }
                };
            }
            else
            {
                btnLocationSelection.IsVisible = false;
            }

            StackLayout hStackLayout = new StackLayout();
            OnBoardingButton btnDoneSetId = new OnBoardingButton(Container)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = _languageService.GetText("InitPageDone")
            };

            // Completes setup for a single id. If the id is still unverified, it must pass the
            // check-digit test. If nothing was scanned, the same kind of package a scan would
            // produce is built from the typed text. The entry is then reloaded by id and saved
            // again with the layout's type.
            btnDoneSetId.Clicked += async (o, e) =>
            {
                if (((Entry)txtId.InputView).IsEnabled)
                {
                    if (!ProcessCRCEntry((Entry)txtId.InputView, Language.Language.Instance.GetText("InitPageGatewayMainDevice")))
                    {
                        return;
                    }
                }

                if (((Entry)txtId.InputView).IsEnabled == false)
                {
                    List<Entry> entries = new List<Entry> { (Entry)txtId.InputView };

                    if (!ValidateRequiredEntries(ref entries))
                    {
                        return;
                    }

                    if (_deviceView.Record == null)
                    {
                        // Uses field keys 6/7 for a SIM gateway and 4/5 for a main device. For
                        // example, the id "MAINDEV12345678" gives "4MAINDEV,512345678", which
                        // GetProcessScannerResultView treats as a main-device package.
                        await EvaluateExpression((simCardGateway ? "6" : "4") + ExtractSensorTypeFromSSID(((Entry)txtId.InputView).Text) + (simCardGateway ? ",7" : ",5") + ExtractDeviceIdFromSSID(((Entry)txtId.InputView).Text));
                    }

                    if (!String.IsNullOrEmpty(((Entry)txtId.InputView).Text))
                    {
                        // Reads the stored entry for this id, so SaveDevice updates it instead of
                        // creating a new one when the IDs match.
                        var savedDevice = ComponentService.LoadEntry(((Entry)txtId.InputView).Text);
                        if (simCardGateway)
                        {
                            SaveDevice(((Entry)txtId.InputView).Text, SensorType.Gateway, savedDevice);
                        }
                        else
                        {
                            SaveDevice(((Entry)txtId.InputView).Text, SensorType.MainDevice, savedDevice);
                        }
                        //Done
                        await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("InitPageMsgTitleInfo"), _languageService.GetText("InitPageMsgDeviceCompleted"), _languageService.GetText("InitPageMsgOK"));
                    }
                }
                else
                {
                    DisplayAlert(Language.Language.Instance.GetText("InitPageMsgTitleInfo"), Language.Language.Instance.GetText("InitPageWrongCreds"), Language.Language.Instance.GetText("InitPageMsgOK"));
                }
            };
            hStackLayout.Children.Add(lblId);
            hStackLayout.Children.Add(txtId);

            StackLayout hStackButtonLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            hStackButtonLayout.Children.Add(btnScanCode);
            hStackButtonLayout.Children.Add(btnDoneSetId);

            vStackLayout.Children.Add(hStackLayout);
            vStackLayout.Children.Add(locationStackLayout);
            vStackLayout.Children.Add(btnLocationSelection);
            vStackLayout.Children.Add(hStackButtonLayout);

            return vStackLayout;
        }

        #endregion Main Device Controls and Workflow

        #region Events and functions

        #region Picker Selection Changed

        /// <summary>
        /// Swaps the last child of _selection for a fresh stack holding the chosen option's
        /// layouts. The layouts are the same instances each time, so typed and scanned values
        /// survive switching back and forth. An unknown or null selection keeps the current layout
        /// and shows the not-supported alert.
        /// </summary>
        private async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            StackLayout layout = new StackLayout();
            if (_devicTypePicker.SelectedItem != null && _selectionDict.ContainsKey(_devicTypePicker.SelectedItem.ToString()))
            {
                _selection.Children.RemoveAt(_selection.Children.Count - 1);
                _selectionDict[_devicTypePicker.SelectedItem.ToString()].ForEach(x => layout.Children.Add(x.Current));
                _selection.Children.Add(layout);
                layout.Focus();
                this.ForceLayout();
            }
            else
            {
                await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("InitPageError"), _languageService.GetText("InitPageDeviceTypeNotSupported"), _languageService.GetText("InitPageMsgOK"));
            }
        }

        #endregion Picker Selection Changed

        #region Data Sync

        /// <summary>
        /// Runs offline while asking whether the "default" configuration, certificates and device
        /// setup are up to date, then switches back online. It returns true only when all three are
        /// up to date.
        /// </summary>
        private async Task<bool> CheckSetupAvailable()
        {
            ComponentService.SwitchOnlineMode(false);
            var config = await SyncService.IsUp2Date<OnBoardingConfig>("default");
            var certs = await SyncService.IsUp2Date<Certificate>("default");
            var setup = await SyncService.IsUp2Date<DeviceSetup>("default");

            ComponentService.SwitchOnlineMode(true);
            return config && certs && setup;
        }

        /// <summary>
        /// Scans a code and strips its checksum, using ',' as the separator. The result is tried
        /// first as a field package. The SERNR form is then tried on the raw, unstripped scan.
        /// Because EvaluateExpression returns true for non-null text without a comma, the fallback
        /// runs only when the stripped result is null or a comma package fails to parse. An empty
        /// or cancelled scan does nothing.
        /// </summary>
        private async void BtnScanCode_Clicked(object sender, System.EventArgs e)
        {
            var result = await CodeScannerService.ScanQRCodeAsync();

            if (!string.IsNullOrEmpty(result))
            {
                string codeToProcess = SimpleCRC.CheckAndStripChecksum(result, ',');
                if (!await EvaluateExpression(codeToProcess))
                {
                    if (!EvaluateMibedorExpression(result))
                    {
                        DisplayAlert(_languageService.GetText("InitPageError"), _languageService.GetText("InitPageQRCodeWrong") + " \n\n" + result, _languageService.GetText("InitPageMsgOK"));
                    }
                }
            }
        }

        /// <summary>
        /// When anything is outdated, locations for the container's device group are synced first,
        /// then back URLs, configuration, certificates and device setup. When everything is
        /// current, only the local "default" device setup is loaded.
        /// </summary>
        protected override async Task LoadData(bool force)
        {
            var available = await CheckSetupAvailable();

            if (!available)
            {
                await this.ComponentService.SynchLocations(Container.DeviceGroupID);
                // The remaining syncs run in a continuation of SynchBackURLs, so they need its
                // result first; the continuation is unwrapped so the awaited task completes when
                // all syncs are done.
                await SyncService.SynchBackURLs().ContinueWith(async (c) =>
                {
                    await SyncService.SynchConfiguration();
                    await SyncService.SynchCertifiactes();
                    await SyncService.SynchDeviceSetup();
                }).Unwrap();
            }
            else
            {
                await this.ComponentService.LoadDeviceSetup("default");
            }
        }

        /// <summary>
        /// Keeps the reload indicator visible and running until ForceReload finishes.
        /// </summary>
        private async void _reloadData_Clicked(object sender, EventArgs e)
        {
            _activityIndicator.IsVisible = true;
            _activityIndicator.IsRunning = true;

            await ForceReload();

            _activityIndicator.IsVisible = false;
            _activityIndicator.IsRunning = false;
        }

        private async void _refreshingElement_Refreshing(object sender, EventArgs e)
        {
            // IsRefreshing is cleared on the main thread once the reload completes.
            _refreshingElement.IsRefreshing = true;
            await ForceReload();
            Device.BeginInvokeOnMainThread(() =>
            {
                _refreshingElement.IsRefreshing = false;
            });
        }

        private async Task ForceReload()
        {
            await this.ComponentService.SynchLocations(Container.DeviceGroupID);
            // Same chaining as in LoadData, but runs unconditionally; setup is synced before
            // configuration and certificates here. The continuation is unwrapped so the awaited
            // task completes when all syncs are done.
            await SyncService.SynchBackURLs().ContinueWith(async (c) =>
            {
                await SyncService.SynchDeviceSetup();
                await SyncService.SynchConfiguration();
                await SyncService.SynchCertifiactes();
            }).Unwrap();
        }
        #endregion Data Sync

        #region Connectivity and Save Functions

        /// <summary>
        /// Reuses the given record only when it is non-null and its ID equals id (CompareTo returns
        /// 0); otherwise a new record with id and type is created. In the reused case the record
        /// keeps its own Type. For example, a record with ID "ABC" is reused for id "ABC" but
        /// replaced for "ABD". The start time, component id and OtherData are then set before
        /// saving. Callers that pass no OtherData overwrite it with an empty string.
        /// </summary>
        private DeviceRecord SaveDevice(string id, SensorType type, DeviceRecord device, string otherdata = "")
        {
            if (device == null || id.CompareTo(device.ID) != 0)
            {
                device = new DeviceRecord() { ID = id, Type = type };
            }
            device.StartTime = DateTime.Now;
            device.ComponentID = Container.Id;
            device.Type = device.Type;
            device.OtherData = otherdata;
            ComponentService.SaveEntry(device);
            return device;
        }

        #endregion Connectivity and Save Functions

        #endregion Events and functions

        #region String processing

        /// <summary>
        /// Each comma-separated part is a one-character field key followed by its value. Example:
        /// "1GW,212345678,3pw" yields {'1':"GW", '2':"12345678", '3':"pw"}. Empty parts are
        /// skipped; a repeated key throws ScannerException.
        /// </summary>
        public void GetProcessScannerResultView(string result, char separator, View view)
        {
            // Each part's first character is the field key and the rest is its value.
            var seperatedStrings = result.Split(separator);
            Dictionary<char, string> fields = new Dictionary<char, string>();

            foreach (var seperatedString in seperatedStrings)
            {
                if (seperatedString.Count() > 0)
                {
                    if (fields.ContainsKey(seperatedString[0]))
                    {
                        throw new ScannerException();
                    }
                    fields.Add(seperatedString[0], seperatedString.Substring(1));
                }
            }

            // The checks run in this order: combined Wi-Fi (1–5), combined SIM (6, 7, 4, 5), Wi-Fi
            // gateway (1–3), main device (4, 5), SIM gateway (6, 7). A package holding more keys
            // than it needs is therefore matched by the fullest combination that fits. For
            // example, "1GW,2ID,3pw,4MD,5ID2" becomes combined Wi-Fi rather than a gateway alone.
            // Any set of keys that matches none of these throws.
            if (fields.Keys.Contains('1') &&
                fields.Keys.Contains('2') &&
                fields.Keys.Contains('3') &&
                fields.Keys.Contains('4') &&
                fields.Keys.Contains('5')) //gateway and main device package
            {
                // Setting the picker selection fires Picker_SelectedIndexChanged, which swaps in
                // the combined layouts.
                _devicTypePicker.SelectedItem = _languageService.GetText("InitPageGatewayMainDevice");
                if (_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewayMainDevice")))
                {
                    // The gateway id and SSID are fields 1 and 2 joined: "GW" + "12345678" gives
                    // "GW12345678". Field 1 alone becomes the sensor name, and field 3 becomes the
                    // password.
                    _selectionDict[_languageService.GetText("InitPageGatewayMainDevice")][0].Record = new DeviceRecord() { ID = fields['1'] + (fields.Keys.Contains('2') ? fields['2'] : String.Empty), SensorName = fields['1'], Type = SensorType.Gateway };
                    _selectionDict[_languageService.GetText("InitPageGatewayMainDevice")][0].PutData(new Dictionary<string, string> { { "InitPageSsid", fields['1'] + (fields.Keys.Contains('2') ? fields['2'] : String.Empty) }, { "pwd", fields.Keys.Contains('3') ? fields['3'] : String.Empty } });

                    // The main device's id is fields 4 and 5 joined, and field 4 is its sensor
                    // name. It goes into the second feeder of the option.
                    _selectionDict[_languageService.GetText("InitPageGatewayMainDevice")][1].Record = new DeviceRecord() { ID = fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty), SensorName = fields['4'], Type = SensorType.MainDevice };
                    _selectionDict[_languageService.GetText("InitPageGatewayMainDevice")][1].PutData(new Dictionary<string, string> { { "InitPageId", fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty) } });
                }
            }
            else if (fields.Keys.Contains('6') &&
                fields.Keys.Contains('7') &&
                fields.Keys.Contains('4') &&
                fields.Keys.Contains('5')) //gateway and main device scanned package
            {
                // For a SIM gateway, fields 6 and 7 form the gateway id and are written to the
                // "InitPageId" entry, because that layout has no SSID or password.
                _devicTypePicker.SelectedItem = _languageService.GetText("InitPageGatewaySimMainDevice");
                if (_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewaySimMainDevice")))
                {
                    _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][0].Record = new DeviceRecord() { ID = fields['6'] + (fields.Keys.Contains('7') ? fields['7'] : String.Empty), SensorName = fields['6'], Type = SensorType.Gateway };
                    _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][0].PutData(new Dictionary<string, string> { { "InitPageId", fields['6'] + (fields.Keys.Contains('7') ? fields['7'] : String.Empty) } });

                    _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][1].Record = new DeviceRecord() { ID = fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty), SensorName = fields['4'], Type = SensorType.MainDevice };
                    _selectionDict[_languageService.GetText("InitPageGatewaySimMainDevice")][1].PutData(new Dictionary<string, string> { { "InitPageId", fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty) } });
                }
            }
            else if (fields.Keys.Contains('1') &&
                     fields.Keys.Contains('2') &&
                     fields.Keys.Contains('3')) //gateway package
            {
                _devicTypePicker.SelectedItem = _languageService.GetText("InitPageGateway");
                if (_selectionDict.ContainsKey(_languageService.GetText("InitPageGateway")))
                {
                    // Only filled when the Wi-Fi gateway option is offered. Otherwise the records
                    // and entries stay unchanged.
                    _selectionDict[_languageService.GetText("InitPageGateway")][0].Record = new DeviceRecord() { ID = fields['1'] + (fields.Keys.Contains('2') ? fields['2'] : String.Empty), SensorName = fields['1'], Type = SensorType.Gateway };
                    _selectionDict[_languageService.GetText("InitPageGateway")][0].PutData(new Dictionary<string, string> { { "InitPageSsid", fields['1'] + (fields.Keys.Contains('2') ? fields['2'] : String.Empty) }, { "pwd", fields.Keys.Contains('3') ? fields['3'] : String.Empty } });
                }
            }
            else if (fields.Keys.Contains('4') &&
                     fields.Keys.Contains('5')) //main device package
            {
                _devicTypePicker.SelectedItem = _languageService.GetText("InitPageMainDevice");
                if (_selectionDict.ContainsKey(_languageService.GetText("InitPageMainDevice")))
                {
                    _selectionDict[_languageService.GetText("InitPageMainDevice")][0].Record = new DeviceRecord() { ID = fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty), SensorName = fields['4'], Type = SensorType.MainDevice };
                    _selectionDict[_languageService.GetText("InitPageMainDevice")][0].PutData(new Dictionary<string, string> { { "InitPageId", fields['4'] + (fields.Keys.Contains('5') ? fields['5'] : String.Empty) } });
                }
            }
            else if (fields.Keys.Contains('6') &&
                     fields.Keys.Contains('7')) //sim gateway package
            {
                _devicTypePicker.SelectedItem = _languageService.GetText("InitPageGatewaySim");
                if (_selectionDict.ContainsKey(_languageService.GetText("InitPageGatewaySim")))
                {
                    _selectionDict[_languageService.GetText("InitPageGatewaySim")][0].Record = new DeviceRecord() { ID = fields['6'] + (fields.Keys.Contains('7') ? fields['7'] : String.Empty), SensorName = fields['6'], Type = SensorType.Gateway };
                    _selectionDict[_languageService.GetText("InitPageGatewaySim")][0].PutData(new Dictionary<string, string> { { "InitPageId", fields['6'] + (fields.Keys.Contains('7') ? fields['7'] : String.Empty) } });
                }
            }
            else
                throw new ScannerException();
        }

        #endregion String processing
    }
}
