/*
 * Shows the device's reported state after onboarding: a list of state captions with icons, any
 * attached devices with a button to pick each one's location, an information line and a reboot
 * button. The constructor starts an asynchronous chain that reads the device state and then the
 * attached devices. It hands both results to PrepareListView, which moves to the main thread and
 * fills the controls built by CreateStatusView, so those controls must exist by then. Reboot is
 * enabled only when no error entry appears and every other counted state reads OK.
 * AttachedDeviceCell saves a record for the chosen device and opens a location page whose callback
 * writes the picked name back into the cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Views.Builders;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class StatusPage : OnBoardingPage
    {
        #region Controls

        OnBoardingButton _reboot;
        OnBoardingLabel _lblDeviceId, _lblAttachedDevicesText;

        #endregion

        #region Diagnostic
        private SfListView _states, _attachedDevices;
        OnBoardingLabel _information;
        #endregion

        private DeviceRecord _device;
        private IOnBoardingComponentService ComponentService;
        /// <summary>
        /// Maps two-letter state codes to translated captions. PrepareListView indexes this with
        /// every reported code except the error key, IC and FC, so any other code the device
        /// reports must be listed here.
        /// </summary>
        private Dictionary<string, string> _stateMapping;

        public StatusPage(ComponentContainer container, DeviceRecord device)
            : base(container)
        {
            _device = device;
            _stateMapping = new Dictionary<string, string>();

            // Resolved here or in CreateInitialView, whichever runs first. Each attached-device
            // cell receives it from this field through the item template.
            if (ComponentService == null)
            {
                ComponentService = Resolver.Resolve<IOnBoardingComponentService>();
            }

            _stateMapping.Add("SC", _languageService.GetText("StatusPageSC"));
            _stateMapping.Add("SK", _languageService.GetText("StatusPageSK"));
            _stateMapping.Add("CA", _languageService.GetText("StatusPageCA"));
            _stateMapping.Add("T1", _languageService.GetText("StatusPageT1"));
            _stateMapping.Add("T2", _languageService.GetText("StatusPageT2"));
            _stateMapping.Add("SU", _languageService.GetText("StatusPageSU"));

            // Attached devices are requested only after the state task finishes. Both results then
            // go to PrepareListView, which marshals its UI work to the main thread because this
            // continuation need not run there.
            OnboardingService.Device.GetState().ContinueWith(x => {
                    OnboardingService.Device.GetAttachedDevices().ContinueWith(y =>
                    {
                        if (x.IsCompleted && y.IsCompleted)
                        {
                            PrepareListView(x.Result, y.Result);
                        }
                    });
            });
        }

        /// <summary>
        /// Builds the page content, resolving ComponentService first if it is still null, because
        /// the attached-device template passes it to each new cell.
        /// </summary>
        protected override View CreateInitialView()
        {
            if (ComponentService == null)
            {
                ComponentService = Resolver.Resolve<IOnBoardingComponentService>();
            }
            
            return CreateStatusView();
        }

        #region Diagnostic

        /// <summary>
        /// Stacks the device caption, state list, attached-device heading and list, information
        /// line and reboot button top to bottom inside a ScrollView. Most of these start hidden or
        /// disabled until PrepareListView has data.
        /// </summary>
        private View CreateStatusView()
        {
            ScrollView scroll = new ScrollView();
            OnBoardingStackLayout sl = new OnBoardingStackLayout(_container)
            {
                BackgroundColor = Color.FromHex(_container.BackgroundColor)
            }; 
            
            _lblDeviceId = new OnBoardingLabel(_container);
            _lblDeviceId.HeightRequest = 40;
            _lblDeviceId.HorizontalTextAlignment = TextAlignment.Center;
            _lblDeviceId.Text = _languageService.GetText("StatusPageWaitingDeviceState");
            _lblDeviceId.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            // Each row is a StateCell bound to a key/value pair of the dictionary assigned as
            // ItemsSource. List scrolling is off, and PrepareListView sets the height explicitly.
            _states = new SfListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                IsScrollingEnabled = false,
                ItemTemplate = new DataTemplate(() => { return new StateCell(_container); })
            };
            // Stays hidden unless the device reports at least one attached device.
            _lblAttachedDevicesText = new OnBoardingLabel(_container)
            {
                Text = _languageService.GetText("StatusPageAttachedDevices"),
                Margin = new Thickness(5, 0, 0, 0),
                IsVisible = false
            };
            _attachedDevices = new SfListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                IsScrollingEnabled = false,
                ItemTemplate = new DataTemplate(() => { return new AttachedDeviceCell(_container, ComponentService, Navigation); }),
                 IsVisible = false
            };
            _information = new OnBoardingLabel(_container)
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = (double)(new FontSizeConverter().ConvertFromInvariantString("Small")),
                IsVisible = false
            };
            _reboot = new OnBoardingButton(_container);
            _reboot.Text = _languageService.GetText("StatusPageReboot");
            _reboot.Clicked += _reboot_Clicked;
            // Only PrepareListView enables this, and only when the device state is all OK.
            _reboot.IsEnabled = false;
            sl.Padding = new Thickness(5, 5, 5, 0);
            sl.Children.Add(_lblDeviceId);
            sl.Children.Add(_states);
            sl.Children.Add(_lblAttachedDevicesText);
            sl.Children.Add(_attachedDevices);
            sl.Children.Add(_information);
            sl.Children.Add(_reboot);
            scroll.Content = sl;
            // Without a background image URL, the scroll view is returned as it is. Otherwise it
            // is wrapped by BackgroundImageViewBuilder.
            if (string.IsNullOrWhiteSpace(_container.BackgroundPictureInfo.Url))
            {
                return scroll;
            }
            else
            {
                BackgroundImageViewBuilder builder = new BackgroundImageViewBuilder(scroll, _container.BackgroundPictureInfo);
                return builder.Build();
            }          
        }

        private async void  _reboot_Clicked(object sender, EventArgs e)
        {
            // The end time is stamped and the record saved before the reboot command is sent.
            _device.EndTime = DateTime.Now;
            OnboardingService.SaveEntry(_device);
            OnboardingService.Device.Reboot();


            // Index of the page directly beneath this one. The loop runs once and removes just
            // that page, so the final PopAsync lands two levels back. For example, with a stack of
            // Home, Scan and Status, Count is 3, index 1 removes Scan, and popping leaves Home.
            // The stack must hold at least two pages.
            var id = this.Navigation.NavigationStack.Count - 2;

            for (var i = 0; i < 1; i++)
            {
                this.Navigation.RemovePage(this.Navigation.NavigationStack[id]);
                id--;
            }

            Resolver.Resolve<IWifiService>().Disconnect();

            await this.Navigation.PopAsync();
        }

        /// <summary>
        /// Sorts reported states into two dictionaries and shows one of them. statesOK ends up
        /// holding the entries that are not OK and statesNOK those that read OK. The names are used
        /// as they stand.
        /// </summary>
        private void PrepareListView(DeviceState state, List<string> attachedDevices)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // With no states reported, nothing changes and the waiting text stays on screen.
                if (state.States.Count > 0)
                {
                    var statesOK = new Dictionary<string, string>();
                    var statesNOK = new Dictionary<string, string>();
                    var attachedDevicesRecordDictionary = new Dictionary<string, string>();
                    var deviceIsOK = true;
            
                    foreach (var v in state.States)
                    {
                        if (v.Key == OnboardingService.Device.ErrorKey)
                        {
                            // The error entry is captioned with the StatusPageWaitingDeviceState
                            // text, or with "Error" when that text is empty. Either way it marks
                            // the device as not OK.
                            string errors = _languageService.GetText("StatusPageWaitingDeviceState");
                            if (!string.IsNullOrEmpty(errors))
                            {
                                statesOK[errors] = v.Value;
                            }
                            else
                            {
                                statesOK.Add("Error", v.Value);
                            }
                            deviceIsOK = false;
                        }else if(v.Key != "IC" && v.Key != "FC"){
                            if (v.Value != "OK")
                            {
                                statesOK.Add(_stateMapping[v.Key], v.Value);
                                deviceIsOK = false;
                            }
                            else
                            {
                                statesNOK.Add(_stateMapping[v.Key], v.Value);
                                deviceIsOK &= true;
                            }
                            
                        }
                    }

                    // Each attached device ID becomes a key whose value is the translated
                    // StatusPageLocation text. The cell shows the key as the ID and the value as
                    // its button text. Duplicate IDs collapse into one entry.
                    if (attachedDevices != null && attachedDevices.Any())
                    {
                        _lblAttachedDevicesText.IsVisible = true;
                        _attachedDevices.IsVisible = true;
                        foreach (var attachedDevice in attachedDevices)
                        {
                            attachedDevicesRecordDictionary[attachedDevice] = _languageService.GetText("StatusPageLocation");
                        }
                        _attachedDevices.ItemsSource = attachedDevicesRecordDictionary;
                    }


                    _information.IsVisible = true;
                    // A single non-OK entry shows only the failing states with the NOK text.
                    // Otherwise only the OK states are shown, and reboot is enabled.
                    if (!deviceIsOK)
                    {
                        _information.Text = _languageService.GetText("StatusPageInfoNOK");
                        _states.ItemsSource = statesOK;
                        // The height is (Medium font size + 20) × (rows + 1). With a Medium size
                        // of 16 and three failing states, that gives 36 × 4 = 144.
                        _states.HeightRequest = ((Device.GetNamedSize(NamedSize.Medium, typeof(Label)) + 20) * (statesOK.Count + 1));
                    }
                    else
                    {
                        _information.Text = _languageService.GetText("StatusPageInfoOK");
                        _reboot.IsEnabled = true;
                        _states.ItemsSource = statesNOK;
                        _states.HeightRequest = ((Device.GetNamedSize(NamedSize.Medium, typeof(Label)) + 20 ) * (statesNOK.Count + 1));
                    }
                    // The device name is appended directly to the translated caption, with no
                    // separator added here.
                    _lblDeviceId.Text = _languageService.GetText("StatusPageDeviceState") + state.DeviceName;
                    _attachedDevices.AutoFitMode = AutoFitMode.Height;
                    _states.AutoFitMode = AutoFitMode.Height;
                }
            });
        }

        #endregion

        /// <summary>
        /// Leaves the toolbar item list unchanged, so this page adds no toolbar items.
        /// </summary>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
        }
    }

    #region Cells

    /// <summary>
    /// A horizontal row with a state icon followed by its caption. The label shows the pair's Key,
    /// and the image source comes from the Value through StateConverter. The placeholder text is
    /// replaced once the row is bound.
    /// </summary>
    public class StateCell : ViewCell
    {
        private Image _imgState;
        private OnBoardingLabel _label1;


        public StateCell(ComponentContainer container)
        {
            _label1 = new OnBoardingLabel(container)
            {
                Text = "Label 1",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            _label1.SetBinding(Label.TextProperty, new Binding("Key", BindingMode.OneWay));

            _label1.HorizontalOptions = LayoutOptions.StartAndExpand;
            _label1.VerticalOptions = LayoutOptions.StartAndExpand;

            _imgState = new Image();
            _imgState.SetBinding(Image.SourceProperty, new Binding("Value", BindingMode.OneWay, new NorsaLix.BaseKit.Utils.Converters.StateConverter()));
            // The icon is sized to the label's font size so it matches the text line.
            _imgState.HeightRequest = _label1.FontSize;
            _imgState.HorizontalOptions = LayoutOptions.FillAndExpand;
            _imgState.VerticalOptions = LayoutOptions.CenterAndExpand;

            StackLayout sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 5, 5, 5)
            };

            sl.Children.Add(_imgState);
            sl.Children.Add(_label1);

            View = sl;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }

    /// <summary>
    /// A two-row, three-column grid. The left column holds the ID and Location captions, the middle
    /// column the bound ID and the picked location, and the right column a button spanning both
    /// rows whose text is the bound Value.
    /// </summary>
    public class AttachedDeviceCell : ViewCell
    {
        ComponentContainer componentContainer;
        IOnBoardingComponentService ComponentService;
        OnBoardingLabel locationLabel;
        INavigation Navigation;

        public AttachedDeviceCell(ComponentContainer container, IOnBoardingComponentService componentService, INavigation navigation)
        {
            componentContainer = container;
            ComponentService = componentService;
            Navigation = navigation;
            var idTextLabel = new OnBoardingLabel(container)
            {
                Text = "ID:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            var idLabel = new OnBoardingLabel(container)
            {
                Text = "",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            idLabel.SetBinding(Label.TextProperty, new Binding("Key", BindingMode.OneWay));
            var locationTextLabel = new OnBoardingLabel(container)
            {
                Text = "Location:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            locationLabel = new OnBoardingLabel(container)
            {
                Text = "",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            var locationButton = new OnBoardingButton(container)
            {
                Text = "Location",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            locationButton.SetBinding(Button.TextProperty, new Binding("Value", BindingMode.OneWay));
            // A click saves a record for the ID currently shown in idLabel and opens the location
            // picker for it.
            locationButton.Clicked += async (sender, args) =>
            {
                await SaveLocation(idLabel.Text);
            };

            Grid deviceGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {

                    },
                    new RowDefinition
                    {

                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Margin = new Thickness(25, 5, 5, 5),
                Padding = new Thickness(1, 1, 1, 1)
            };

            deviceGrid.Children.Add(idTextLabel, 0, 0);
            deviceGrid.Children.Add(idLabel, 1, 0);
            // The arguments are left 2, right 3, top 0 and bottom 2, so the button fills the last
            // column across both rows.
            deviceGrid.Children.Add(locationButton, 2, 3, 0, 2);
            deviceGrid.Children.Add(locationTextLabel, 0, 1);
            deviceGrid.Children.Add(locationLabel, 1, 1);

            View = deviceGrid;
        }

        /// <summary>
        /// Reuses the given record only when its ID equals id. Otherwise it creates a new record
        /// with id and type. It then stamps the start time, component ID and extra data, and saves
        /// through the component service. The record is returned for further use.
        /// </summary>
        private DeviceRecord SaveDevice(string id, SensorType type, DeviceRecord device, string otherdata = "")
        {
            if (device == null || id.CompareTo(device.ID) != 0)
            {
                device = new DeviceRecord
                {
                    ID = id,
                    Type = type,
                };
            }

            device.StartTime = DateTime.Now;
            device.ComponentID = componentContainer.Id;
            device.Type = device.Type;
            device.OtherData = otherdata;

            ComponentService.SaveEntry(device);

            return device;
        }

        /// <summary>
        /// Passes null, so a fresh record is always created and saved before the picker opens. The
        /// callback writes the chosen name into this cell's location label and returns true.
        /// LocationSelectionPage decides when to call it.
        /// </summary>
        private async Task SaveLocation(string deviceId)
        {
            var device = SaveDevice(deviceId, SensorType.MainDevice, null);
            Func<string, bool> action = (deviceName) =>
            {
                locationLabel.Text = deviceName;
                return true;
            };
            await Navigation.PushAsync(new LocationSelectionPage(componentContainer, device, action));
        }
    }

    #endregion

}
