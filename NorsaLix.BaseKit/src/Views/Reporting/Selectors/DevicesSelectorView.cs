/*
 * Shows device groups or devices as a paged list of switches and turns the chosen items into a
 * device-map reporting configuration. OnAppearing runs GetDevices, which loads the groups,
 * flattens their devices and builds one selector model per group in GroupsList and one per device
 * in DevicesList. SetListView filters the list picked by DisplayState, using SelectionState and
 * the search text, into DevicesSelectorList. LoadMoreItems then copies that list page by page into
 * the collection bound to the list view. Each switch change reaches UpdateReportingConfig, which
 * sends the selected UUIDs to the messenger under the container id.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Reporting;
using NorsaLix.BaseKit.Reporting.Configurations;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.ViewModels;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Reporting.Selectors
{
    public class DevicesSelectorView : BaseView, IViewLifecycle, IReportingSelector
    {
        /// <summary>
        /// Which of the two model lists is shown. The default value GROUPS matches index 0 of the
        /// kind combo box.
        /// </summary>
        enum DISPLAY { GROUPS, DEVICES };
        /// <summary>
        /// Whether every row passes the filter or only rows already switched on. The default value
        /// ALL matches index 0 of its combo box.
        /// </summary>
        enum SELECTION { ALL, SELECTED };

        private Func<string, Task> NavigationFunc { get; set; }
        private DevicesSelectorContainer Container;
        /// <summary>
        /// The combo box handlers compare the chosen text with these entries by position, so index
        /// 0 must stay groups and index 1 devices. The same holds for AllOrSelectedSource with all
        /// and selected.
        /// </summary>
        private List<string> GroupsOrDevicesSource;
        private List<string> AllOrSelectedSource;

        private ITMatixClient NorsaLixClient;
        private NorsaLix.BaseKit.DTOs.LandaRialication LandaRialication { get; set; }
        private ReportingComponentsMessenger ReportingMessenger;
        private DISPLAY DisplayState { get; set; }
        private SELECTION SelectionState { get; set; }


        private SfComboBox DeviceOrGroupComboBox;
        private SfComboBox SelectedOrAllComboBox;
        private EnhancedEntry SearchTxt;
        private Switch SelectAllSwitch;
        private SfListView GroupsOrDevicesListView;

        private List<NorsaLix.BaseKit.DTOs.DeviceGroup> Groups;
        /// <summary>
        /// Built with SelectMany over Groups, so a device that belongs to two groups appears here
        /// twice.
        /// </summary>
        private List<NorsaLix.BaseKit.DTOs.DeviceDto> Devices;
        /// <summary>
        /// Every row that passed the current filter. DevicesSelectorObservables holds the leading
        /// part of it that has been loaded so far.
        /// </summary>
        private List<DevicesSelectorModel> DevicesSelectorList;

        private ObservableCollection<DevicesSelectorModel> DevicesSelectorObservables;
        /// <summary>
        /// These models hold the selection state. The filtered collections reference the same
        /// instances, so toggling a visible row updates these lists.
        /// </summary>
        private List<DevicesSelectorModel> GroupsList;
        private List<DevicesSelectorModel> DevicesList;

        /// <summary>
        /// Rows added per page. It falls back to 15 when the container gives no LoadSize.
        /// </summary>
        private int LoadSize;
        private Command LoadMoreItemsCommand;

        /// <summary>
        /// Lowered during bulk toggling so that each row's switch event does not rebuild and resend
        /// the configuration.
        /// </summary>
        private bool ShouldUpdateReportingConfig = true;

        /// <summary>
        /// Starts with empty lists. The rows arrive later, when OnAppearing calls GetDevices.
        /// </summary>
        public DevicesSelectorView(DevicesSelectorContainer container, Func<string, Task> navigationFunc, BaseKit.DTOs.LandaRialication landaRia)
        {
            NavigationFunc = navigationFunc;
            LandaRialication = landaRia;

            Container = container;
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();

            AllOrSelectedSource = new List<string>()
            {
                Language.Language.Instance.GetText("ALL"),
                Language.Language.Instance.GetText("SELECTED")
            };
            GroupsOrDevicesSource = new List<string>()
            {
                Language.Language.Instance.GetText("DEVICE_GROUPS"),
                Language.Language.Instance.GetText("DEVICES")
            };

            DevicesSelectorObservables = new ObservableCollection<DevicesSelectorModel>();
            DevicesSelectorList = new List<DevicesSelectorModel>();
            GroupsList = new List<DevicesSelectorModel>();
            DevicesList = new List<DevicesSelectorModel>();

            LoadSize = Container.LoadSize.HasValue ? Container.LoadSize.Value : 15;
            LoadMoreItemsCommand = new Command<object>(LoadMoreItems, CanLoadMoreItems);

            CreateUI(container);
        }

        /// <summary>
        /// Reuses models and groups that were already loaded. The lists are new, but they hold the
        /// same model instances. Because Groups and Devices are filled here, a later GetDevices
        /// fetches again only if either is empty.
        /// </summary>
        public DevicesSelectorView(DevicesSelectorContainer container, Func<string, Task> navigationFunc, BaseKit.DTOs.LandaRialication landaRia, List<DevicesSelectorModel> groupsList, List<DevicesSelectorModel> devicesList, List<BaseKit.DTOs.DeviceGroup> groups)
        {
            NavigationFunc = navigationFunc;
            LandaRialication = landaRia;

            Container = container;
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            ReportingMessenger = Resolver.Resolve<ReportingComponentsMessenger>();

            AllOrSelectedSource = new List<string>()
            {
                Language.Language.Instance.GetText("ALL"),
                Language.Language.Instance.GetText("SELECTED")
            };
            GroupsOrDevicesSource = new List<string>()
            {
                Language.Language.Instance.GetText("DEVICE_GROUPS"),
                Language.Language.Instance.GetText("DEVICES")
            };

            DevicesSelectorObservables = new ObservableCollection<DevicesSelectorModel>();
            DevicesSelectorList = new List<DevicesSelectorModel>();
            GroupsList = new List<DevicesSelectorModel>(groupsList);
            DevicesList = new List<DevicesSelectorModel>(devicesList);
            Groups = new List<BaseKit.DTOs.DeviceGroup>(groups);
            Devices = Groups.SelectMany(g => g.Devices).ToList();

            LoadSize = Container.LoadSize.HasValue ? Container.LoadSize.Value : 15;
            LoadMoreItemsCommand = new Command<object>(LoadMoreItems, CanLoadMoreItems);

            CreateUI(container);
            // Fills the list view at once, since no fetch may follow.
            SetListView(string.Empty);
        }

        /// <summary>
        /// Returns early when both Groups and Devices already have items. Otherwise it fetches the
        /// groups, flattens their devices and replaces both model lists, which drops any selection
        /// flags held by the old models.
        /// </summary>
        private async Task GetDevices()
        {
            if (Groups != null && Groups.Any() && Devices != null && Devices.Any()) { return; }

            Groups = (await NorsaLixClient.GetDevicesAsync(LandaRialication.Id, true, true, false)).ResultList;

            // A null or empty DeviceGroupIds keeps every fetched group. Otherwise only groups
            // whose id is listed are kept.
            if (Container.DeviceGroupIds != null && Container.DeviceGroupIds.Any())
            {
                Groups = Groups.Where(d => Container.DeviceGroupIds.Contains(d.Id)).ToList();
            }

            Devices = Groups.SelectMany(g => g.Devices).ToList();
            GroupsList.Clear();
            foreach (BaseKit.DTOs.DeviceGroup deviceGroup in Groups)
            {
                // A null entry gives a model whose fields are all null.
                GroupsList.Add(new DevicesSelectorModel
                {
                    Id = deviceGroup?.Id,
                    UUID = deviceGroup?.UUID,
                    Name = deviceGroup?.Name
                });
            }
            DevicesList.Clear();
            foreach (BaseKit.DTOs.DeviceDto device in Devices)
            {
                DevicesList.Add(new DevicesSelectorModel
                {
                    Id = device?.Id,
                    UUID = device?.UUID,
                    Name = device?.Name
                });
            }

            // Fills the view from the first page, using the current display and selection state
            // and an empty search.
            SetListView(string.Empty);
        }

        /// <summary>
        /// Builds the UUID list from every selected device, followed by every device of every
        /// selected group. For example, device a selected plus group G holding b and c gives [a, b,
        /// c]. If a is also in G, it appears twice, because duplicates are not removed.
        /// </summary>
        private void UpdateReportingConfig()
        {
            if (!ShouldUpdateReportingConfig) { return; }

            List<DevicesSelectorModel> DeviceObservablesSelected = DevicesList.Where(x => x.IsSelected).ToList();
            List<DevicesSelectorModel> GroupObservablesSelected = GroupsList.Where(x => x.IsSelected).ToList();
            List<string> deviceUUIDs = new List<string>();

            deviceUUIDs.AddRange(DeviceObservablesSelected.Select(x => x.UUID));
            foreach (DevicesSelectorModel deviceGroupObservable in GroupObservablesSelected)
            {
                // Groups are matched by Id. A selected model with no matching group adds nothing.
                BaseKit.DTOs.DeviceGroup deviceGroup = Groups?.FirstOrDefault(x => x.Id == deviceGroupObservable.Id);
                if (deviceGroup != null)
                {
                    deviceUUIDs.AddRange(deviceGroup.Devices.Select(x => x.UUID));
                }
            }

            DeviceMapReportingConfiguration reportingConfiguration = new DeviceMapReportingConfiguration()
            {
                DeviceUUIDs = deviceUUIDs
            };

            //update the reporting config
            if (Container != null && Container.Id != null)
            {
                // Sent only when the container has an id. Otherwise the built configuration is
                // discarded.
                ReportingMessenger.SetConfig(Container.Id, reportingConfiguration);
            }
        }

        private void SetListView(string searchTxt)
        {
            // Turns a null search into an empty string, so later string calls get a value.
            searchTxt = string.IsNullOrEmpty(searchTxt) ? string.Empty : searchTxt;
            if (DisplayState == DISPLAY.GROUPS)
            {
                SetItemListView(searchTxt, GroupsList);
            }
            else
            {
                SetItemListView(searchTxt, DevicesList);
            }
        }

        /// <summary>
        /// Clears both the filtered list and the bound collection before filtering, so every call
        /// starts from page one.
        /// </summary>
        private void SetItemListView(string searchTxt, List<DevicesSelectorModel> ItemList)
        {
            DevicesSelectorObservables.Clear();
            DevicesSelectorList.Clear();
            foreach (DevicesSelectorModel DeviceOrDeviceGroupObservable in ItemList)
            {
                // In SELECTED mode, a row passes only if it is switched on.
                if (SelectionState == SELECTION.ALL || DeviceOrDeviceGroupObservable.IsSelected)
                {
                    if (!string.IsNullOrEmpty(searchTxt))
                    {
                        // Both the query and the name are stripped of special characters before
                        // scoring.
                        searchTxt = StringTools.RemoveSpecialCharacters(searchTxt);
                        string name = DeviceOrDeviceGroupObservable.Name;
                        name = StringTools.RemoveSpecialCharacters(name);

                        int score;
                        // A row is kept only when the fuzzy match succeeds and its score is at
                        // least -10.
                        if (FuzzySearch.FuzzyMatchScoring(searchTxt, name, out score) && score >= -10)
                        {
                            DevicesSelectorList.Add(DeviceOrDeviceGroupObservable);
                        }
                    }
                    else if (DeviceOrDeviceGroupObservable.Name.ToLower().Contains(searchTxt.ToLower()))
                    {
                        DevicesSelectorList.Add(DeviceOrDeviceGroupObservable);
                    }
                }
            }

            // Loads the first page of the new result.
            LoadMoreItems(null);
        }

        /// <summary>
        /// Tells the list view's manual load-more whether rows remain. It returns false once every
        /// filtered row is in the bound collection.
        /// </summary>
        private bool CanLoadMoreItems(object obj)
        {
            if (DevicesSelectorObservables.Count >= DevicesSelectorList.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the busy indicator, waits 500 ms, then appends the next page. With 40 rows and
        /// LoadSize 15: at 0 shown it adds 15; at 30 shown, 30 + 15 &gt;= 40, so it adds 40 - 30 =
        /// 10. With no rows it adds 0.
        /// </summary>
        private async void LoadMoreItems(object obj)
        {
            GroupsOrDevicesListView.IsBusy = true;

            await Task.Delay(500);

            int currentCount = DevicesSelectorObservables.Count;

            int nextCount = currentCount + LoadSize >= DevicesSelectorList.Count ? DevicesSelectorList.Count - currentCount : LoadSize;

            AddItems(currentCount, nextCount);

            GroupsOrDevicesListView.IsBusy = false;
        }

        /// <summary>
        /// Appends the rows at positions index through index + count - 1, in order.
        /// </summary>
        private void AddItems(int index, int count)
        {
            for (int i = index; i < index + count; i++)
            {
                DevicesSelectorObservables.Add(DevicesSelectorList[i]);
            }
        }

        /// <summary>
        /// Each IsSelected change can toggle a bound row switch, and that switch's handler would
        /// call UpdateReportingConfig. The flag holds those calls back, so the configuration is
        /// built and sent once after the loop.
        /// </summary>
        private void ChangeIsSelectedOnListItems(List<DevicesSelectorModel> ItemList, bool isSelected)
        {
            ShouldUpdateReportingConfig = false;

            foreach (DevicesSelectorModel item in ItemList)
            {
                item.IsSelected = isSelected;
            }

            ShouldUpdateReportingConfig = true;

            UpdateReportingConfig();
        }

        /// <summary>
        /// Runs for toggles made by the user and for those made through the two-way binding.
        /// </summary>
        private void SwitchIsSelected_Toggled(object sender, ToggledEventArgs e)
        {
            UpdateReportingConfig();
        }

        /// <summary>
        /// If the select-all switch is on, turning it off raises SelectAllSwitch_Toggled with
        /// false. That handler deselects every item in the list that DisplayState now picks, then
        /// refreshes the view. If the switch is off, the view is refreshed here.
        /// </summary>
        private void DeviceOrDeviceGroupComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (e.Value.ToString() == GroupsOrDevicesSource[0])
            {
                DisplayState = DISPLAY.GROUPS;
            }
            else if (e.Value.ToString() == GroupsOrDevicesSource[1])
            {
                DisplayState = DISPLAY.DEVICES;
            }

            if (SelectAllSwitch.IsToggled)
            {
                SelectAllSwitch.IsToggled = false;
            }
            else
            {
                SetListView(SearchTxt.Text);
            }
        }

        /// <summary>
        /// Changes only which rows pass the filter. The selection itself is left as it is.
        /// </summary>
        private void SelectedOrAllComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (e.Value.ToString() == AllOrSelectedSource[0])
            {
                SelectionState = SELECTION.ALL;
            }
            else if (e.Value.ToString() == AllOrSelectedSource[1])
            {
                SelectionState = SELECTION.SELECTED;
            }

            SetListView(SearchTxt.Text);
        }

        /// <summary>
        /// Applies to every item in the current list, including rows hidden by the filter or not
        /// yet loaded. The view is then rebuilt to show the new state.
        /// </summary>
        private void SelectAllSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (DisplayState == DISPLAY.GROUPS)
            {
                ChangeIsSelectedOnListItems(GroupsList, e.Value);
            }
            else
            {
                ChangeIsSelectedOnListItems(DevicesList, e.Value);
            }

            SetListView(SearchTxt.Text);
        }

        /// <summary>
        /// The search runs only when the entry is completed, not on each keystroke.
        /// </summary>
        private void SearchTxt_Completed(object sender, EventArgs e)
        {
            SetListView(SearchTxt.Text);
        }

        /// <summary>
        /// Runs on the main thread. If loading throws, the exception is swallowed, the lists stay
        /// as they were and the busy indicator is cleared in finally.
        /// </summary>
        public void OnAppearing()
        {
            Device.BeginInvokeOnMainThread((async () =>
            {
                try
                {
                    GroupsOrDevicesListView.IsBusy = true;
                    await GetDevices();
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    GroupsOrDevicesListView.IsBusy = false;
                }
            }));
        }

        public void OnDisappearing()
        {
        }

        /// <summary>
        /// Builds, from top to bottom, the search entry, the all/selected combo box, a row with the
        /// groups/devices combo box and the select-all switch, and the list.
        /// </summary>
        private void CreateUI(DevicesSelectorContainer container)
        {
            StackLayout mainStackLayout = new StackLayout();

            SearchTxt = new EnhancedEntry()
            {
                Placeholder = Language.Language.Instance.GetText("SEARCH"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 2.5)
            };
            SearchTxt.Completed += SearchTxt_Completed;
            mainStackLayout.Children.Add(SearchTxt);

            // The handler is attached after SelectedIndex is set, so the starting selection does
            // not trigger a refresh.
            SelectedOrAllComboBox = new SfComboBox()
            {
                ComboBoxSource = AllOrSelectedSource,
                SelectedIndex = 0,
                IsEditableMode = false,
                Margin = new Thickness(10, 2.5)
            };
            SelectedOrAllComboBox.SelectionChanged += SelectedOrAllComboBox_SelectionChanged;
            mainStackLayout.Children.Add(SelectedOrAllComboBox);

            #region grid for combo boxes
            Grid deviceOrDeviceGroupAndSelectedOrAllGrid = new Grid();
            deviceOrDeviceGroupAndSelectedOrAllGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            deviceOrDeviceGroupAndSelectedOrAllGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(9, GridUnitType.Star) });
            deviceOrDeviceGroupAndSelectedOrAllGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            #endregion grid for combo boxes

            #region stack layout for combo box and switch
            StackLayout deviceOrDeviceGroupAndSelectAllstackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            DeviceOrGroupComboBox = new SfComboBox()
            {
                ComboBoxSource = GroupsOrDevicesSource,
                SelectedIndex = 0,
                IsEditableMode = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2.5)
            };
            DeviceOrGroupComboBox.SelectionChanged += DeviceOrDeviceGroupComboBox_SelectionChanged;
            SelectAllSwitch = new Switch()
            {
                Margin = new Thickness(10, 2.5)
            };
            SelectAllSwitch.Toggled += SelectAllSwitch_Toggled;

            deviceOrDeviceGroupAndSelectAllstackLayout.Children.Add(DeviceOrGroupComboBox);
            deviceOrDeviceGroupAndSelectAllstackLayout.Children.Add(SelectAllSwitch);
            mainStackLayout.Children.Add(deviceOrDeviceGroupAndSelectAllstackLayout);
            #endregion stack layout for combo box and switch

            GroupsOrDevicesListView = new SfListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = Orientation.Vertical,
                AutoFitMode = AutoFitMode.Height,
                ItemSpacing = new Thickness(0, 5),
                Margin = new Thickness(10, 2.5)
            };
            SetListItemTemplate();
            // The list view shows only the loaded pages, not the whole of DevicesSelectorList.
            GroupsOrDevicesListView.ItemsSource = DevicesSelectorObservables;
            GroupsOrDevicesListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
            // Manual mode runs LoadMoreItemsCommand on request, and CanLoadMoreItems decides
            // whether the option is offered.
            GroupsOrDevicesListView.LoadMoreOption = LoadMoreOption.Manual;
            GroupsOrDevicesListView.LoadMoreCommand = LoadMoreItemsCommand;
            mainStackLayout.Children.Add(GroupsOrDevicesListView);

            Content = mainStackLayout;
        }

        /// <summary>
        /// Each row shows the name in a 4:1 grid next to a switch bound to IsSelected.
        /// </summary>
        private void SetListItemTemplate()
        {
            double fontSize = 14;

            GroupsOrDevicesListView.ItemTemplate = new DataTemplate(() =>
            {
                Label nameLbl = new Label()
                {
                    FontSize = fontSize
                };
                nameLbl.SetBinding(Label.TextProperty, "Name");
                nameLbl.HorizontalOptions = LayoutOptions.StartAndExpand;
                nameLbl.TextColor = Color.FromHex("#666");
                nameLbl.HorizontalTextAlignment = TextAlignment.Start;
                nameLbl.Margin = new Thickness(5, 0);

                Switch switchIsSelected = new Switch()
                {
                };
                // The two-way binding writes each toggle back into the shared model, which
                // UpdateReportingConfig reads.
                switchIsSelected.SetBinding(Switch.IsToggledProperty, "IsSelected", BindingMode.TwoWay);
                switchIsSelected.HorizontalOptions = LayoutOptions.End;
                switchIsSelected.Margin = new Thickness(5, 0);
                // Every toggle sends a fresh configuration, unless ShouldUpdateReportingConfig is
                // lowered during a bulk change.
                switchIsSelected.Toggled += SwitchIsSelected_Toggled;

                Grid switchGrid = new Grid();
                switchGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                switchGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                switchGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                switchGrid.Children.Add(nameLbl, 0, 0);
                switchGrid.Children.Add(switchIsSelected, 1, 0);

                return new ViewCell
                {
                    View = switchGrid
                };
            });
        }
    }
}
