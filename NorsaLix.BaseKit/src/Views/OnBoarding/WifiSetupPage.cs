/*
 * Shows a device's stored setup for editing and sends it to the device over Wi-Fi. The initial
 * view is an empty placeholder; once OnboardingService.LoadDeviceSetup completes, ReInit builds on
 * the main thread a country picker and a list of key/value rows. Submitting checks the Wi-Fi link,
 * then deploys certificates, two tokens and the setup, saves the setup and the device record and
 * opens StatusPage. _setup is shared by the picker, the rows and the submit handler, and _messages
 * gathers "Notify" messages received while the page exists, shown after a submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Views.Builders;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class WifiSetupPage : OnBoardingPage
    {
        private DeviceSetup _setup;
        private readonly DeviceRecord _deviceRecord;

        private ProgressBar _progressBar;
        private OnBoardingLabel _lblTransactionInfo;

        /// <summary>
        /// Collects text from "Notify" messages; cleared in OnAppearing once the view exists, shown
        /// after deployment when not empty.
        /// </summary>
        private System.Text.StringBuilder _messages;

        /// <summary>
        /// Rows bound to the list view; one instance is kept and refilled by InitSetup.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SetupEntry> _entries;
        private SfListView _setupView;
        public WifiSetupPage(ComponentContainer container, DeviceRecord device) : base(container)
        {
            _deviceRecord = device;
            _entries = new System.Collections.ObjectModel.ObservableCollection<SetupEntry>();
            _messages = new System.Text.StringBuilder();

            //register for deployment messages
            MessagingCenter.Subscribe<Notifications.InformationMessage>(this, "Notify", x => _messages.AppendLine(x.Data));
        }

        /// <summary>
        /// Returns a placeholder at once and replaces Content when loading ends. The continuation
        /// may run off the UI thread, so the rebuild and the error alert are both posted to the
        /// main thread; a cancelled load shows nothing and keeps the placeholder.
        /// </summary>
        protected override View CreateInitialView()
        {
            OnboardingService.SwitchOnlineMode(false);
            var stuff = OnboardingService.LoadDeviceSetup("default");
            stuff.ContinueWith(x => 
                {
                    if (!x.IsFaulted && !x.IsCanceled)
                        ReInit(x.Result);
                    else if (x.IsFaulted)
                    {
                        // GetBaseException unwraps the task's AggregateException to the innermost
                        // exception for the message.
                        var message = x.Exception.GetBaseException().Message;
                        Device.BeginInvokeOnMainThread(async () =>
                            await DisplayAlert(_languageService.GetText("SetupPageError"), message,
                                _languageService.GetText("SetupPageOk")));
                    }
                });
            return new StackLayout();
        }

        /// <summary>
        /// Reinitializes the setup information.
        /// </summary>
        /// <param name="setup">The setup.</param>
        private void ReInit(DeviceSetup setup)
        {
            // _setup is assigned before CreateSetupView because InitSetup and CreateCountryView
            // both read it.
            Device.BeginInvokeOnMainThread(() => 
            {
                _setup = setup;
                Content = CreateSetupView();
                _setupView.RefreshListViewItem(-1, -1, false);
            });
        }


        /// <summary>
        /// Creates the setup view.
        /// called when view is present
        /// </summary>
        /// <returns>visual stuff</returns>
        private View CreateSetupView()
        {
            //get Setup
            InitSetup();

            // InitSetup ran just above, so _entries is filled before the list view binds to it.
            var layout = new OnBoardingStackLayout(_container)
            {
                Padding = new Thickness(20, 20, 20, 0),
                BackgroundColor = Color.FromHex(_container.BackgroundColor)
            };

            var stackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.FromHex(_container.BackgroundColor)
            };

            //add picker for countries
            stackLayout.Children.Add(CreateCountryView());

            // Each row is a SetupEntryCell; list scrolling is off so the outer ScrollView scrolls
            // the picker and rows together.
            _setupView = new SfListView()
            {
                ItemsSource = _entries,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new SetupEntryCell(_container);
                }),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                IsScrollingEnabled = false
            };

            stackLayout.Children.Add(_setupView);

            var scroller = new ScrollView() { Content = stackLayout, VerticalOptions = LayoutOptions.FillAndExpand };

            layout.Children.Add(scroller);

            // Starts hidden at 0; the submit handler moves it through 0.33, 0.66 and 1.
            _progressBar = new ProgressBar() { IsVisible = false, Progress = 0 };

            layout.Children.Add(_progressBar);

            _lblTransactionInfo = new OnBoardingLabel(_container)
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small")
            };

            layout.Children.Add(_lblTransactionInfo);

            var btn = new OnBoardingButton(_container) { Text = _languageService.GetText("SetupPageSubmit") };

            btn.Clicked += BtnDeploySetup_Clicked;
            btn.Margin = new Thickness(0, 0, 0, 10);

            layout.Children.Add(btn);

            // Row heights follow each cell's content.
            _setupView.AutoFitMode = AutoFitMode.Height;

            _setupView.RefreshListViewItem(-1, -1, false);

            // With a non-blank background URL the layout is wrapped by BackgroundImageViewBuilder;
            // otherwise it is returned as is.
            if (!string.IsNullOrWhiteSpace(_container.BackgroundPictureInfo.Url))
                return new BackgroundImageViewBuilder(layout, _container.BackgroundPictureInfo).Build();

            return layout;
        }

        /// <summary>
        /// The first entry of _setup.Setup is taken to be the country. The picker shows it, so it
        /// is left out of the rows. This depends on the enumeration order of Setup. Row edits reach
        /// _setup only on submit; the picker writes the country at once.
        /// </summary>
        private void InitSetup()
        {
            // Cleared first so a repeated ReInit doesn't duplicate rows.
            _entries.Clear();
            //skip country setup
            foreach (var keyValue in _setup.Setup.Skip(1))
            {
                _entries.Add(new SetupEntry()
                {
                    Key = keyValue.Key,
                    Value = keyValue.Value
                });
            }
        }

        private View CreateCountryView()
        {
            //create lables
            var lbl = new OnBoardingLabel(_container) { HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            lbl.Text = _languageService.GetText("SetupPageCountries");

            //create dropdown
            var combobox = new SfComboBox();
            combobox.DataSource = _setup.Countries;
            // The picker starts on the first pair's value; Setup must hold at least one pair,
            // since First throws InvalidOperationException on an empty sequence.
            combobox.SelectedItem = _setup.Setup.First().Value;
            // The pick is written back into that first pair, which is sent with the setup.
            combobox.SelectionChanged += (sender, e) => _setup.Setup[_setup.Setup.First().Key] = combobox.SelectedItem as string;

            //compose
            var grid = new Grid();
            // 0.3 and 0.7 star widths split the row 30/70, the same split SetupEntryCell uses, so
            // the picker lines up with the rows.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.7, GridUnitType.Star) });
            grid.Children.Add(lbl, 0, 0);
            grid.Children.Add(combobox, 1, 0);
            return grid;
        }

        protected override void OnAppearing()
        {
            // _progressBar is null until the setup view is built, so the first appearance skips
            // this; later appearances, such as returning from StatusPage, reset label, progress
            // and messages and show the bar.
            if (_progressBar != null)
            {
                _lblTransactionInfo.Text = string.Empty;
                _progressBar.Progress = 0;
                _progressBar.IsVisible = true;
                _messages.Clear();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Returns true when connected. Otherwise asks to retry: Retry runs the check again
        /// recursively until it connects or the user cancels; Cancel returns false with no further
        /// check because &amp;&amp; stops there.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckWifiConnection()
        {
            //check if device is connected
            if (!XLabs.Ioc.Resolver.Resolve<IWifiService>().IsConnectedToWifi(_deviceRecord.ID, _deviceRecord.OtherData))
            {
                //ask to retry
                return await DisplayAlert(_languageService.GetText("SetupPageMsgTitleNotConnected"),
                    string.Format(_languageService.GetText("SetupPageMsgNotConnected"), _deviceRecord.ID),
                    _languageService.GetText("SetupPageRetry"),
                    _languageService.GetText("SetupPageCancel"))
                    && await CheckWifiConnection();
            }
            return true;
        }

        /// <summary>
        /// Runs the steps in order, each awaiting the previous, with the button disabled meanwhile
        /// so no second run starts. sender is cast to Button, the only control wired to this
        /// handler.
        /// </summary>
        private async void BtnDeploySetup_Clicked(object sender, EventArgs e)
        {
            if (!await CheckWifiConnection()) 
                return;

            _progressBar.IsVisible = true;
            (sender as Button).IsEnabled = false;

            //load certificates
            await OnboardingService.LoadConfig("default");

            //deploy certificate stuff
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendCertificates");

            // Only the certificate step is guarded. On failure the button is enabled again and no
            // tokens or setup are sent. The device ID replaces {0} in the exception message.
            try
            {
                var device = OnboardingService.Device;
                var certificates = await OnboardingService.LoadCertificates(false);
                await device.DeployCertificates(certificates);
            }
            catch (Exception ex)
            {
                await DisplayAlert(_languageService.GetText("SetupPageError"), ex.Message.Replace("{0}", _deviceRecord.ID), _languageService.GetText("SetupPageOk"));
                (sender as Button).IsEnabled = true;
                return;
            }

            // 0.33 marks the certificate step done.
            _progressBar.Progress = 0.33;
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendTokens");

            #region generate tokens

            // Both tokens get the same DeviceIdentifier and SerialNumber strings; they are
            // deployed first, then saved locally, and their values put on the device record saved
            // at the end.
            var token1 = OnboardingService.GenerateToken();
            var token2 = OnboardingService.GenerateToken();
            token1.DeviceIdentifier = "device";
            token1.SerialNumber = "iotSerialNumber";
            token2.DeviceIdentifier = "device";
            token2.SerialNumber = "iotSerialNumber";

            await OnboardingService.Device.DeployTokens(new Token[] { token1, token2 });
            OnboardingService.SaveTokensToDb(new Token[] { token1, token2 });

            _deviceRecord.Token1 = token1.Value;
            _deviceRecord.Token2 = token2.Value;

            #endregion generate tokens

            // Edited values are copied back only for keys still present in Setup. The country
            // entry is not among the rows; the country picker has already written it.
            _progressBar.Progress = 0.66;
            //update entries
            foreach (var entry in _entries)
                if (_setup.Setup.ContainsKey(entry.Key))
                    _setup.Setup[entry.Key] = entry.Value;

            // The setup, now holding the row edits and the picked country, is deployed and then
            // saved under "default", the name it was loaded from.
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendSetup");
            //deploy setup
            await OnboardingService.Device.DeploySetup(_setup);

            await OnboardingService.SaveDeviceSetup(_setup, "default");
            // Bar hidden and button enabled again before the message alert, so the page is usable
            // when it closes.
            _progressBar.Progress = 1;
            _progressBar.IsVisible = false;
            (sender as Button).IsEnabled = true;

            // Shows every Notify message collected since the last reset in one alert.
            if (_messages.Length > 0)
                await DisplayAlert(_languageService.GetText("SetupPageInfo"), _messages.ToString(), _languageService.GetText("SetupPageOk"));

            // The record, now carrying both token values, is saved before navigating to
            // StatusPage.
            OnboardingService.SaveEntry(_deviceRecord);

            await Navigation.PushAsync(new StatusPage(_container, _deviceRecord));
        }

        /// <summary>
        /// Adds no toolbar items; the list passed in is left unchanged.
        /// </summary>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
            //nothing to do here
        }
    }

    #region cells & adapter

    /// <summary>
    /// This is the visualization for one setupentry
    /// </summary>
    public class SetupEntryCell : ViewCell
    {
        private OnBoardingLabel _lbl;
        private OnBoardingTextBox _entry;

        /// <summary>
        /// The _grid to be added to the view cells view property.
        /// </summary>
        private Grid _grid = new Grid();

        /// <summary>
        /// Builds a 30/70 row: a label for the key and a text box two-way bound to Value, so edits
        /// land in the SetupEntry that submit copies into the setup.
        /// </summary>
        public SetupEntryCell(ComponentContainer container)
        {
            _lbl = new OnBoardingLabel(container) { HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center };
            _entry = new OnBoardingTextBox(container, false);

            _lbl.SetBinding(Label.TextProperty, "Key");
            // Besides the Key binding, BindingContextChanged sets the label to the localized text
            // for the key.
            _lbl.BindingContextChanged += _lbl_BindingContextChanged;
            _entry.InputView.SetBinding(Entry.TextProperty, "Value", BindingMode.TwoWay);

            _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.3, GridUnitType.Star) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.7, GridUnitType.Star) });

            _grid.Children.Add(_lbl, 0, 0);
            _grid.Children.Add(_entry, 1, 0);

            View = _grid;
        }

        /// <summary>
        /// Handles the BindingContextChanged event of the _lbl control. determines if the setup entry ist visible and readonly.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void _lbl_BindingContextChanged(object sender, EventArgs e)
        {
            // Returns early when the context is cleared. ViewService decides per key: a hidden key
            // collapses the row (invisible, height 0, cell disabled); a shown key gets a text box
            // disabled when the key is read-only. _grid.IsEnabled carries the visibility result.
            if (_lbl.BindingContext == null)
                return;
            _lbl.Text = Language.Language.Instance.GetText((_lbl.BindingContext as SetupEntry).Key);
            _grid.IsEnabled = Services.ViewService.Instance.GetVisibility((_lbl.BindingContext as SetupEntry).Key);

            if (!_grid.IsEnabled)
            {
                _grid.IsVisible = false;
                _grid.HeightRequest = 0;
                IsEnabled = false;
            }
            else
                _entry.IsEnabled = !Services.ViewService.Instance.GetReadOnly((_lbl.BindingContext as SetupEntry).Key);
        }
    }

    /// <summary>
    /// Plain key/value row; Value is edited through the cell's two-way binding.
    /// </summary>
    public class SetupEntry
    {
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get;
            set;
        }
    }

    #endregion cells & adapter
}
