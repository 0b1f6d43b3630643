/*
 * Shows a device's saved setup for editing and pushes it to the device. The page starts as an
 * empty placeholder while the setup named "default" loads. On success, ReInit swaps in the real
 * view on the UI thread; there the first setup pair becomes a tappable country row and the
 * remaining pairs become list entries. Submitting checks the Wi-Fi connection, deploys
 * certificates, two tokens and the edited setup, saves the setup and the device record, then opens
 * StatusPage. Texts from "Notify" messages are collected and shown after the deploy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Notifications;
using NorsaLix.BaseKit.Services;
using Syncfusion.ListView.XForms;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using XLabs.Ioc;


namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class SetupPage : OnBoardingPage
    {
        private DeviceSetup _setup;
        private readonly DeviceRecord _deviceRecord;
        private ProgressBar _bar;
        private OnBoardingLabel _lblTransactionInfo;
        readonly StringBuilder _messages;
        readonly ObservableCollection<SetupEntry> _entries; 
        private SfListView _setupView;

        public SetupPage(ComponentContainer container, DeviceRecord device) : base(container)
        {
            _deviceRecord = device;
            _entries = new ObservableCollection<SetupEntry>();
            _messages = new StringBuilder();
            // Collects the text of "Notify" messages so they can be shown together once deployment
            // finishes; OnAppearing clears this buffer.
            MessagingCenter.Subscribe<InformationMessage>(this, "Notify",
                x => _messages.AppendLine(x.Data)); 
        }

        protected override View CreateInitialView()
        {
            OnboardingService.SwitchOnlineMode(false);

            // this will retrieve the last setup
            OnboardingService.LoadDeviceSetup("default").ContinueWith(x =>
            {
                // Result is read only when the task succeeded; a failed load is reported to the user.
                if( !x.IsFaulted && !x.IsCanceled )
                {
                    // Runs on the continuation's thread; ReInit marshals the view building onto
                    // the UI thread.
                    ReInit(x.Result);
                }
                else if( x.IsFaulted )
                {
                    // GetBaseException unwraps the task's AggregateException, so the alert shows
                    // the innermost message.
                    var message = x.Exception.GetBaseException().Message;
                    Device.BeginInvokeOnMainThread(async () =>
                        await DisplayAlert(_languageService.GetText("SetupPageError"), message,
                            _languageService.GetText("SetupPageOk")));
                }
            });
            // This is a placeholder that ReInit replaces once the setup loads; if the load fails
            // or is canceled, it stays.
            return new StackLayout();
        }

        private void ReInit(DeviceSetup setup)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // retrieve last setup
                _setup = setup;
                // _setup must be set first because the view builders read it. CreateSetupView also
                // assigns _setupView, which the next line refreshes.
                Content = CreateSetupView();
                _setupView.RefreshListViewItem(-1, -1,false);
            });
        }
        
        private View CreateSetupView()
        {
            
            var layout = new OnBoardingStackLayout(_container)
            {
                Padding = new Thickness(20, 20, 20, 0),
                BackgroundColor = Color.FromHex( _container.BackgroundColor)
            };
            layout.Children.Add(CreateCountryView());
            // Rebuilds _entries from the current setup; clearing it first keeps a repeated ReInit
            // from doubling the list.
            InitSetup();

            // Displays _entries through SetupEntryCell; the submit handler later reads each
            // entry's Key and Value from this same collection.
            _setupView = new SfListView()
            {
                ItemsSource = _entries,
                ItemTemplate = new DataTemplate(()=> new SetupEntryCell(_container)),
                VerticalOptions = LayoutOptions.FillAndExpand              
            };

            _setupView.AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height;

            _setupView.RefreshListViewItem(-1, -1, false);

            layout.Children.Add(_setupView);
         


            // Hidden until a deployment runs; progress then steps through 0.33, 0.66 and 1 as
            // certificates, tokens and setup are sent.
            _bar = new ProgressBar()
            {
                IsVisible = false,
                Progress = 0
            };
            layout.Children.Add(_bar);

            _lblTransactionInfo = new OnBoardingLabel(_container)
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Small")
            };
            layout.Children.Add(_lblTransactionInfo);

            var btnSetup = new OnBoardingButton(_container)
            {
                Text = _languageService.GetText("SetupPageSubmit")
            };

            btnSetup.Clicked += BtnDeploySetup_Clicked;
            layout.Children.Add(btnSetup);

            return new ScrollView()
            {
                Content = layout
            };
        }

        private void InitSetup()
        {
            _entries.Clear();

            // Skip(1) here and First() at the country row split the same enumeration, so the first
            // pair appears only in the country row.
            foreach( var kv in _setup.Setup.Skip(1))
            {
                _entries.Add(new SetupEntry()
                {
                    Key = kv.Key,
                    Value = kv.Value
                });
            }
        }

        private View CreateCountryView()
        {
            var grid = new Grid();

            var lblKey = new OnBoardingLabel(_container)
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };

            var lblCountry = new OnBoardingLabel(_container)
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large")
            };


            // Lbl_BindingContextChanged sets this label's text to the localized text for the
            // pair's key whenever its binding context changes.
            lblKey.SetBinding(Label.TextProperty, new Binding("Key"));
            lblKey.BindingContextChanged += Lbl_BindingContextChanged;
            lblCountry.SetBinding(Label.TextProperty, new Binding("Value"));

            // Star widths of 0.3 and 0.7 split the row 30% to the key label and 70% to the
            // country.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.3, GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.7, GridUnitType.Star)
            });

        
            grid.Children.Add(lblKey,0,0);
            grid.Children.Add(lblCountry, 1,0);
            // The grid's context flows down to both labels. It is a copied KeyValuePair, so later
            // changes to the setup do not reach these bindings.
            grid.BindingContext = _setup.Setup.First();

            var tapper = new TapGestureRecognizer();
            tapper.Tapped += (s, e) =>
            {
                DisplayActionSheet(_languageService.GetText("SetupPageCountries"), _languageService.GetText("SetupPageCancel"),null, _setup.Countries.ToArray()).ContinueWith(x=>
                {
                    // The action sheet's continuation may run off the UI thread, so the label
                    // update is marshaled back to it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A dismissed sheet (null) or Cancel leaves everything unchanged. Any
                        // other choice updates both the label and the setup value stored under the
                        // first pair's key.
                        if( x.Result != null && x.Result.CompareTo(_languageService.GetText("SetupPageCancel"))!=0 )
                        {
                            // Set directly because the bound KeyValuePair is a copy and never
                            // changes.
                            lblCountry.Text = x.Result;
                            _setup.Setup[((KeyValuePair<string,string>)grid.BindingContext).Key] = x.Result;
                        }
                    });
                });
            };
            lblCountry.GestureRecognizers.Add(tapper);

            return grid;
        }

        /// <summary>
        /// Throws if the label's binding context is not a KeyValuePair&lt;string,string&gt;.
        /// </summary>
        private void Lbl_BindingContextChanged(object sender, EventArgs e)
        {
            ((Label) sender).Text = Language.Language.Instance.GetText(((KeyValuePair<string, string>) ((Label) sender).BindingContext).Key);
        }

        protected override void OnAppearing()
        {
            // _bar exists only after the setup view is built. When the user returns to the page,
            // the status text, the progress and the collected messages are reset.
            if( _bar != null )
            {
                _lblTransactionInfo.Text = string.Empty;
                _bar.Progress = 0;
                _bar.IsVisible = true;
                _messages.Clear();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// The stages run strictly in order: connection check, certificates, tokens, setup, saving,
        /// then navigation.
        /// </summary>
        private async void BtnDeploySetup_Clicked(object sender, EventArgs e)
        {
            // ensure that we are connected
            if( !Resolver.Resolve<IWifiService>().IsConnectedToWifi(_deviceRecord.ID, _deviceRecord.OtherData))
            {
                // The localized message is a format string whose {0} receives the device ID.
                await DisplayAlert(_languageService.GetText("SetupPageMsgTitleNotConnected"), String.Format(_languageService.GetText("SetupPageMsgNotConnected"), _deviceRecord.ID),
                    _languageService.GetText("SetupPageCancel"));
                return;
            }

            // The button stays disabled while deployment runs, so a second tap cannot start
            // another one.
            _bar.IsVisible = true;
            ((Button) sender).IsEnabled = false;

            // Load the current config
            await OnboardingService.LoadConfig("default");

            // Generating certificates as needed 
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendCertificates");
            try
            {
                var device = OnboardingService.Device;
                var certificates = await OnboardingService.LoadCertificates(false);
                await device.DeployCertificates(certificates);
            }
            catch (Exception e2)
            {
                // The exception text may carry a {0} placeholder, which is filled here with the
                // device ID; the button is re-enabled so the user can retry.
                await DisplayAlert(_languageService.GetText("SetupPageError"), e2.Message.Replace("{0}", _deviceRecord.ID),
                    _languageService.GetText("SetupPageOk"));
                ((Button) sender).IsEnabled = true;
                return;
            }

            _bar.Progress = 0.33;

            // generate tokens 
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendTokens");
            // Both tokens are given the same fixed DeviceIdentifier and SerialNumber before they
            // are sent and stored.
            var firstToken = OnboardingService.GenerateToken();
            var secondToken = OnboardingService.GenerateToken();
            firstToken.DeviceIdentifier = "device";
            firstToken.SerialNumber = "iotSerialNumber";
            secondToken.DeviceIdentifier = "device";
            secondToken.SerialNumber = "iotSerialNumber";

            // send them to the gateway
            await OnboardingService.Device.DeployTokens(new Token[] {firstToken, secondToken});

            // save tokens to db
            OnboardingService.SaveTokensToDb(new Token[] { firstToken, secondToken });

            // update the device record
            _deviceRecord.Token1 = firstToken.Value;
            // The token values are kept on the device record, which is saved just before leaving
            // the page.
            _deviceRecord.Token2 = secondToken.Value;

            _bar.Progress = 0.66;

            // Copies list edits back into the setup; entries whose key is not in the setup are
            // ignored.
            foreach( var entry in _entries)
            {
                if( _setup.Setup.ContainsKey(entry.Key))
                {
                    _setup.Setup[entry.Key] = entry.Value;
                }
            }
            _lblTransactionInfo.Text = _languageService.GetText("SetupPageSendSetup");
            // Saving under "default" after deploying means the next CreateInitialView loads these
            // values.
            await OnboardingService.Device.DeploySetup(_setup);

            // save entries now
            await OnboardingService.SaveDeviceSetup(_setup, "default");

            _bar.Progress = 1;
            _bar.IsVisible = false;
            ((Button)sender).IsEnabled = true;

            // Shows any "Notify" texts gathered since the page was created or last reappeared.
            if( _messages.Length > 0)
            {
                await DisplayAlert(_languageService.GetText("SetupPageInfo"), _messages.ToString(), _languageService.GetText("SetupPageOk"));
            }

            OnboardingService.SaveEntry(_deviceRecord);

            await Navigation.PushAsync(new StatusPage(_container, _deviceRecord));

        }

        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
            // do nothing we do not need a toolbar 
        }
    }
}
