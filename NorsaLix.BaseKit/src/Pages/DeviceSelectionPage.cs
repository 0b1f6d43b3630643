using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.Accordion;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Pages
{
    /// <summary>
    /// This page shows the available device groups and the devices inside.
    /// Also device selection can be toggled on and off.
    /// </summary>
    public class DeviceSelectionPage : BaseContentPage
    {

        #region Private Members
        /// <summary>
        /// Height of the selected-device label. The filter entry and the accordion are placed below
        /// this offset, so changing it moves both.
        /// </summary>
        private const int SelectedDeviceLblHeight = 80;

        /// <summary>
        /// Height of the filter entry. The accordion starts at SelectedDeviceLblHeight +
        /// FilterEntryHeight, which is 130 with the current values.
        /// </summary>
        private const int FilterEntryHeight = 50;

        /// <summary>
        /// Height of the button row at the bottom. The accordion height subtracts it, so on a 700
        /// high page the accordion gets 700 - (80 + 50 + 50) = 520.
        /// </summary>
        private const int ButtonContainerHeight = 50;
        #endregion

        #region Private Properties
        private DeviceSelectionViewContainer _container;
        /// <summary>
        ///  Callback on Ok button pressed with the selected <see cref="DeviceDto"/> as parameter.
        ///  Used to notify that the user clicked the Ok button.
        /// </summary>
        private Func<DeviceDto, bool> CallbackOnOk;
        /// <summary>
        /// AccordionView to update sections after filtering.
        /// </summary>
        private AccordionView Accordion { get; set; }

        /// <summary>
        /// The actually selected device in this view.
        /// When the user changes the selection, this property gets loaded too.
        /// </summary>
        private DeviceDto SelectedDevice { get; set; }

        /// <summary>
        /// Label to show which device is selected by the user.
        /// </summary>
        private Label SelectedDeviceLbl { get; set; }

        /// <summary>
        /// App identifier to request the needed data.
        /// </summary>
        private string AppId { get; set; }

        /// <summary>
        /// Settings for DeviceSelection and TaskRun.
        /// </summary>
        private DeviceSelection DeviceSelection { get; set; }

        /// <summary>
        /// Collection with the device groups which should be shown.
        /// </summary>
        private List<DeviceGroup> DeviceGroups { get; set; }

        /// <summary>
        /// If _container != null, this view will be used instead of the default one.
        /// </summary>
        private DeviceSelectionView _deviceSelectionView;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="DeviceSelectionPage"/> classs with container.
        /// If the _container property is not null, _container will be used instead of the default selection container.
        /// </summary>
        /// <param name="appId">Application identifier.</param>
        /// <param name="container">Container which should be used if not null.</param>
        /// <param name="callbackOnOk">Callback if user clicks Ok button.</param>
        public DeviceSelectionPage(string appId, DeviceSelection deviceSelection, DeviceSelectionViewContainer container, Func<DeviceDto, bool> callbackOnOk = null) : this(appId, deviceSelection, callbackOnOk)
        {
            // This runs after the chained constructor, so a non-null container passed here
            // replaces DeviceSelection.Container. If the settings had no container,
            // _deviceSelectionView is built here so CreateUI can return it.
            _container = container;
            if (_container != null && _deviceSelectionView == null)
            {
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetHasBackButton(this, true);
                _deviceSelectionView = new DeviceSelectionView(_container, deviceSelection, ApplicationDataObj.GetSelectedDevice(appId));
                _deviceSelectionView.OnSelectedDeviceChangeCallback = OnDeviceSelectionViewDeviceChanges;
                _deviceSelectionView.Init(true);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DeviceSelectionPage"/> class.
        /// If the _container property is not null, _container will be used instead of the default selection container.
        /// </summary>
        /// <param name="appId">Application identifier.</param>
        /// <param name="deviceSelection">Settings for DeviceSelection and TaskRun.</param>
        /// <param name="callbackOnOk">Callback if user clicks Ok button.</param>
        public DeviceSelectionPage(string appId, DeviceSelection deviceSelection, Func<DeviceDto, bool> callbackOnOk = null) : base(true)
        {
            AppId = appId;
            DeviceSelection = deviceSelection;
            CallbackOnOk = callbackOnOk;

            // A container in the settings switches the page to DeviceSelectionView. It is built
            // and initialised here, before InitPage, so CreateUI can return it directly.
            if (DeviceSelection.Container != null)
            {
                _container = DeviceSelection.Container;
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetHasBackButton(this, true);
                var selectedDevice = ApplicationDataObj.GetSelectedDevice(appId);
                _deviceSelectionView = new DeviceSelectionView(_container, deviceSelection, selectedDevice);
                _deviceSelectionView.OnSelectedDeviceChangeCallback = OnDeviceSelectionViewDeviceChanges;
                _deviceSelectionView.Init(true);
            }
            else
            {
                _container = null;
            }
        }
        #endregion

        /// <summary>
        /// Initially called method to set the Title and to create the page elements.
        /// </summary>
        public void InitPage(string initialSearchValue = null)
        {
            // The container name is passed through GetText again on the next line, the same as the
            // default key.
            var titleText = _container == null ? Language.Language.Instance.GetText("DEVICE_SELECTION") : _container.Name;
            Title = Language.Language.Instance.GetText(titleText);
            Content = CreateUI(initialSearchValue);
        }

        /// <summary>
        /// Creation of UI.
        /// </summary>
        /// <returns>UI as View</returns>
        private View CreateUI(string initialSearchValue)
        {
            if (_container == null)
            {
                return CreateDefaultUI(initialSearchValue);
            }
            // Only the custom view path reaches this line, and it relies on _deviceSelectionView
            // having been created in the constructor.
            _deviceSelectionView.SetSearchText(initialSearchValue);

            return _deviceSelectionView;
        }

        /// <summary>
        /// Create the default UI.
        /// </summary>
        /// <param name="initialSearchValue">Search value which is set to the Entry.</param>
        /// <returns>Default UI view.</returns>
        private View CreateDefaultUI(string initialSearchValue)
        {
            RelativeLayout layout = new RelativeLayout();

            SelectedDeviceLbl = new Label
            {
                HeightRequest = SelectedDeviceLblHeight,
                FontSize = 20,
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionText),
                VerticalTextAlignment = TextAlignment.Center
            };

            layout.Children.Add(SelectedDeviceLbl,
                Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(SelectedDeviceLblHeight));

            Accordion = new AccordionView();
            Accordion.Template = new ToggleAccordionTemplate(Accordion);

            Accordion.OnElementSelected = OnDeviceSelected;
            var filterEntry = new Entry
            {
                BackgroundColor = Color.FromHex(DefaultColors.DeviceSelectionSearchBackground),
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionSearchText),
                PlaceholderColor = Color.FromHex(DefaultColors.DeviceSelectionSearchText),
                Placeholder = (_container == null || string.IsNullOrEmpty(_container.SearchHint)) 
                    ? Language.Language.Instance.GetText("SEARCH_PLACEHOLDER") : _container.SearchHint
            };

            // Whitespace-only text counts as an empty filter and restores every section. Filtering
            // is skipped until LoadDevices has assigned Sections, so typing before the data
            // arrives has no effect.
            filterEntry.TextChanged += (sender, args) =>
            {
                if (string.IsNullOrWhiteSpace(args.NewTextValue))
                {
                    Accordion.ResetFilter();
                }
                else
                {
                    if (Accordion.Sections != null)
                    {
                        Accordion.Filter(args.NewTextValue, false);
                    }
                }
            };

            layout.Children.Add(filterEntry, Constraint.Constant(0), Constraint.Constant(SelectedDeviceLblHeight),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.Constant(FilterEntryHeight));

            layout.Children.Add(Accordion,
                Constraint.Constant(0), Constraint.Constant(SelectedDeviceLblHeight + FilterEntryHeight),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    // The accordion fills whatever height is left between the filter entry and the
                    // button row.
                    return parent.Height - (SelectedDeviceLblHeight + FilterEntryHeight + ButtonContainerHeight);
                }));

            Grid buttonContainer = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = GridLength.Auto }
                }
            };

            SfButton btnOk = new SfButton
            {
                Text = Language.Language.Instance.GetText("OK"),
                CornerRadius = 8,
                FontSize = 16,
                Margin = new Thickness(0, 5, 0, 5),
                Command = new Command(async () =>
                {
                    // The callback gets SelectedDevice even when it is null. The page is popped
                    // whatever the callback returns.
                    CallbackOnOk?.Invoke(SelectedDevice);
                    await Navigation.PopAsync();
                }),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(DefaultColors.DeviceSelectionButton),
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionButtonText)
            };
            buttonContainer.Children.Add(btnOk, 0, 0);

            SfButton btnRefresh = new SfButton
            {
                Text = Language.Language.Instance.GetText("REFRESH"),
                CornerRadius = 8,
                FontSize = 16,
                Margin = new Thickness(0, 5, 0, 5),
                Command = new Command(async () =>
                {
                    // Refresh bypasses the cache and asks the server.
                    await LoadDevices(false);
                }),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(DefaultColors.DeviceSelectionButton),
                TextColor = Color.FromHex(DefaultColors.DeviceSelectionButtonText)
            };
            buttonContainer.Children.Add(btnRefresh, 1, 0);

            layout.Children.Add(buttonContainer,
                Constraint.Constant(0), Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - ButtonContainerHeight;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.Constant(ButtonContainerHeight));

            // Restores the device remembered for this app before any data loads. LoadDevices then
            // replaces it with the result of InitSelectedDevice.
            SelectedDevice = ApplicationDataObj.GetSelectedDevice(AppId);

            // Loading is deferred to the main thread after the view tree exists. The initial
            // search text is applied only after the sections are set, so the TextChanged handler
            // actually filters something.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LoadDevices();

                if (initialSearchValue != null)
                {
                    //Control changes by itself
                    filterEntry.Text = initialSearchValue;
                }
            });

            layout.BackgroundColor = Color.Transparent;
            var background = new Image
            {
                Source = Device.RuntimePlatform == "Android" ? ImageSource.FromFile("background.jpg") : ImageSource.FromFile("Images/background.jpg"),
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.FromHex(DefaultColors.DeviceSelectionBackground)
            };

            AbsoluteLayout container = new AbsoluteLayout
            {
                Children = { {background, new Rectangle(0,0,1,1), AbsoluteLayoutFlags.All}, {layout, new Rectangle(0,0,1,1), AbsoluteLayoutFlags.All}}
            };

            return container;
        }

        /// <summary>
        /// Callback for selected device.
        /// Sets the new selected device and check to change if not already in toggle mode.
        /// </summary>
        /// <param name="key">Device key in accordion.</param>
        public void OnDeviceSelected(string key)
        {
            // Every device row except the one matching key is switched off, and the section
            // holding the match is opened. The selection is stored only after the loop. Task.Yield
            // after each toggle-view change lets the UI process that change before the next row is
            // handled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                foreach(var child in Accordion.StackLayout.Children)
                {
                    if(child is AccordionSectionView sectionView)
                    {
                        foreach(var view in sectionView.Views)
                        {
                            var toogleView = view.ContentView as ToggleBaseView;
                            // Keys are compared across all sections, so device ids must be unique
                            // over every group, not just within one group.
                            if (view.Element.Key != key)
                            {
                                if (toogleView != null)
                                {
                                    toogleView.IsSwitchEnabled = false;
                                    await Task.Yield();
                                }
                                else if (view.SelectView is Switch offSwitch)
                                {
                                    offSwitch.IsToggled = false;
                                }
                            }
                            else
                            {
                                if (toogleView != null)
                                {
                                    toogleView.IsSwitchEnabled = true;
                                    await Task.Yield();
                                }
                                else if (view.SelectView is Switch onSwitch)
                                {
                                    onSwitch.IsToggled = true;
                                }
                                sectionView.Open();
                            }
                        }
                    }
                }
                
                // GetDevice parses the key as long and throws if it is not numeric. It returns
                // null when no group holds the id, and that clears the selection.
                SetSelectedDevice(GetDevice(key));
            });
        }

        /// <summary>
        /// Sets the new selected device and set SelectedDevice.
        /// </summary>
        /// <param name="device">Device to set as selected device.</param>
        private void SetSelectedDevice(DeviceDto device)
        {
            // A null device or a device without a name shows the generic label text. The null
            // value is still stored and persisted.
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                SelectedDeviceLbl.Text = string.Format(Language.Language.Instance.GetText("SELECTED_DEVICE"), device.Name);
            }
            else
            {
                SelectedDeviceLbl.Text = Language.Language.Instance.GetText("SELECTED_DEVICE_LABEL");
            }

            SelectedDevice = device;
            // Every selection change, including a null one, is written straight to the per-app
            // store.
            ApplicationDataObj.SelectDevice(AppId, device);
        }

        /// <summary>
        /// Load available devices for this app.
        /// </summary>
        /// <param name="loadfromCache">Loads device from cache, if not available, request from server.</param>
        /// <returns>Nothing</returns>
        private async Task LoadDevices(bool loadfromCache = true)
        {
            // On an error result nothing changes. The previous groups, sections and selection stay
            // as they were.
            var devicesResult = await NorsaLixClient.GetDevicesAsync(AppId, loadfromCache, true, false);
            if (!devicesResult.IsError())
            {
                DeviceGroups = devicesResult.ResultList;
                // InitSelectedDevice has to run before GetSelectedDevice so the stored choice
                // matches the freshly loaded groups.
                ApplicationDataObj.InitSelectedDevice(DeviceSelection, AppId, DeviceGroups);
                SetSelectedDevice(ApplicationDataObj.GetSelectedDevice(AppId));
                Accordion.Sections = TransformData();
                if(SelectedDevice != null)
                {
                    // Re-applies the switch states to the rebuilt sections. This calls
                    // SetSelectedDevice a second time once the loop finishes.
                    OnDeviceSelected(SelectedDevice.Id.ToString());
                }
            }
        }

        /// <summary>
        /// Transform list of DeviceGroup to an AccordionSection.
        /// </summary>
        /// <returns>List of AccordionSections.</returns>
        private List<AccordionSection> TransformData()
        {
            // Each group becomes one section keyed by group id, with each device as an element
            // keyed by device id.
            List<AccordionSection> sections = new List<AccordionSection>();

            foreach (var deviceGroup in DeviceGroups)
            {
                var section = new AccordionSection
                {
                    Key = deviceGroup.Id.ToString(),
                    Name = LanguageTools.TranslateStringFromJSON(deviceGroup.Name)
                };

                var elements = new Dictionary<string, AccordionElement>();
                foreach (var dev in deviceGroup.Devices)
                {
                    var element = new AccordionElement
                    {
                        Key = dev.Id.ToString(),
                        Name = dev.Name
                    };

                    // Dictionary.Add throws if a group holds two devices with the same id.
                    elements.Add(element.Key, element);
                }

                section.Elements = elements;
                sections.Add(section);
            }

            return sections;
        }

        /// <summary>
        /// Get device by key.
        /// </summary>
        /// <param name="key">Device id form DB.</param>
        /// <returns>Returns the selected device or null if not available.</returns>
        private DeviceDto GetDevice(string key)
        {
            var devKey = long.Parse(key);
            foreach (var group in DeviceGroups)
            {
                foreach (var dev in group.Devices)
                {
                    if (dev.Id == devKey)
                    {
                        return dev;
                    }
                }
            }

            return null;
        }
        #region DeviceSelectionView
        /// <summary>
        /// Callback from DeviceSelectionView for changed selected device.
        /// </summary>
        private void OnDeviceSelectionViewDeviceChanges()
        {
            // On Android, each selection change in the custom view is persisted and reported
            // straight away. Other platforms only report it when the page disappears.
            if (Device.RuntimePlatform == Device.Android && _deviceSelectionView != null && _deviceSelectionView.SelectedDevices.Count > 0) 
            {
                ApplicationDataObj.SelectDevice(AppId, _deviceSelectionView.SelectedDevices[0]);
                CallbackOnOk?.Invoke(_deviceSelectionView.SelectedDevices[0]);
            }
        }

        /// <summary>
        /// OnCreateToolbar from BaseContentPage.
        /// Not used.
        /// </summary>
        /// <param name="items"></param>
        protected override void OnCreateToolbar(ref List<ToolbarItem> items)
        {
            
        }

        /// <summary>
        /// OnDisappearing from ContentPage.
        /// Update selected devices and trigger callback.
        /// </summary>
        protected override void OnDisappearing()
        {
            // The first selected device of the custom view takes precedence. Otherwise
            // SelectedDevice is reported, which can be null. The callback fires on every
            // disappearance, including after Ok, which has already invoked it once.
            if(_deviceSelectionView != null && _deviceSelectionView.SelectedDevices.Count > 0)
            {
                ApplicationDataObj.SelectDevice(AppId, _deviceSelectionView.SelectedDevices[0]);
                CallbackOnOk?.Invoke(_deviceSelectionView.SelectedDevices[0]);
            }
            else
            {
                CallbackOnOk?.Invoke(SelectedDevice);
            }

            base.OnDisappearing();
        }
        #endregion
    }
}
