/*
 * Builds three list views for a device-selection tab: one list mixing groups and their devices, a
 * paged list of groups, and a paged list of devices that can be limited to one group. Each state
 * class exposes Enter, Leave, head-button and search handlers for the parent DeviceTabView to
 * call, and the head buttons move between states through ParentTab.ChangeState. Each row class
 * pairs a label with a Switch. Toggling the Switch calls back into its owning state, which sets
 * IsSelected on the group or device objects shared with GenericReportingConfigView and then awaits
 * ParentTab.HandleDeviceSelectionChanged. Rebuilds are queued on the main thread with the activity
 * indicator switched on and are switched off at the end, and the paged states add 50 rows at a
 * time as the shared ScrollView reaches its bottom.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;
using System;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils.Tools;
using NorsaLix.BaseKit.Pages;

namespace NorsaLix.BaseKit.Views.GenericReporting
{
    /// <summary>
    /// Shows every group followed by its own devices in one list, filtered by search text and
    /// selection, and rebuilds the whole list each time instead of paging it.
    /// </summary>
    public class DeviceAndGroupState : DeviceTabState, TabState
    {
        private DeviceTabView ParentTab { get; set; }
        private DeviceTabView.Selection SelectionState { get; set; }
        private RelativeLayout ContentStack { get; set; }
        /// <summary>
        /// Holds groups and devices in display order, each group directly followed by its devices;
        /// a device that sits in two groups appears twice.
        /// </summary>
        private List<IGenericReportingViewable> DevicesAndGroups { get; set; } = new List<IGenericReportingViewable>();
        /// <summary>
        /// Counts rebuilds; a queued rebuild keeps the value it took, and it stops as soon as it
        /// sees a newer value, so only the latest rebuild finishes filling the list.
        /// </summary>
        private int RebuildGeneration;

        public DeviceAndGroupState(DeviceTabView parentTab)
        {
            ParentTab = parentTab;

            ContentStack = new RelativeLayout();
            ContentStack.Padding = new Thickness(0);

            DevicesAndGroups = new List<IGenericReportingViewable>();
            // Example: groups A{d1,d2} and B{d3} give the order A, d1, d2, B, d3.
            foreach (DeviceGroup deviceGroup in ParentTab.GenericReportingConfigView.DeviceGroups)
            {
                DevicesAndGroups.Add(deviceGroup);
                foreach (DeviceDto device in deviceGroup.Devices)
                {
                    DevicesAndGroups.Add(device);
                }
            }
        }

        /// <summary>
        /// This state does not page, so unlike the other two states it attaches no scroll handler;
        /// the header is reset and the list rebuilt before the stack becomes the scroll content.
        /// </summary>
        public void Enter()
        {
            ParentTab.LeftHeadButton.Text = ParentTab.Config.GroupsText;
            UpdateState(DeviceTabView.Selection.ALL);
            ParentTab.ScrollContent.Content = ContentStack;
        }

        private void UpdateDeviceAndGroupListView()
        {
            // The indicator is switched on at once, and every exit path of the queued work below
            // switches it off again.
            ParentTab.GenericReportingConfigView.ToggleActivityIndicator(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Example: two quick search changes queue two callbacks; the first takes 1 and
                // yields, the second takes 2 and yields, then the first resumes, sees 1 != 2 and
                // returns without touching the rows.
                int generation = ++RebuildGeneration;
                // Yielding before clearing gives any rebuild queued just after this one the chance
                // to take a newer number first.
                await Task.Yield();
                if (generation != RebuildGeneration)
                {
                    ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
                    return;
                }
                // Rows are placed by absolute Y position, so rows from an earlier or cancelled
                // build must be removed before counting starts again at row zero.
                ContentStack.Children.Clear();
                int currentRow = 0;
                foreach (IGenericReportingViewable baseDevice in DevicesAndGroups)
                {
                    // Yielding for each item keeps the UI responsive on long lists and lets a
                    // newer rebuild cancel this one partway; the rows already added are cleared by
                    // that newer build.
                    await Task.Yield();
                    if (generation != RebuildGeneration)
                    {
                        ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
                        return;
                    }
                    // This search ignores case, like the lowercase comparison used in the
                    // paged states.
                    if (!string.IsNullOrWhiteSpace(ParentTab.SearchTxt.Text) && !baseDevice.Name.ToLower().Contains(ParentTab.SearchTxt.Text.ToLower()))
                    {
                        continue;
                    }
                    // Groups and devices are filtered independently here, so in SELECTED mode a
                    // selected device is listed even when its group is not selected.
                    if (SelectionState == DeviceTabView.Selection.SELECTED && !baseDevice.IsSelected)
                    {
                        continue;
                    }
                    // Each row is full width and 40 high at y = currentRow * 40, for example the
                    // third visible row at y = 80; currentRow counts only rows that were added, so
                    // filtered items leave no gaps.
                    ContentStack.Children.Add(
                        new DeviceOrGroupListEntry(baseDevice, this, ParentTab.GenericReportingConfigView.Container),
                        Constraint.Constant(0), Constraint.Constant(currentRow * DeviceOrGroupListEntry.HEIGHT),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(DeviceOrGroupListEntry.HEIGHT));
                    currentRow++;
                }

                await Task.Yield();
                // This is the last thing to be done and it can be considered the 'callback'.
                ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
            });
        }

        /// <summary>
        /// No scroll handler was attached in Enter, so there is nothing to detach.
        /// </summary>
        public void Leave()
        {
            // Nothing to do
        }

        /// <summary>
        /// Switches the tab to the paged group list.
        /// </summary>
        public void OnLeftHeadButtonClicked()
        {
            ParentTab.ChangeState(new DeviceGroupState(ParentTab));
        }

        /// <summary>
        /// Flips between listing everything and listing only selected entries; each flip triggers a
        /// full rebuild.
        /// </summary>
        public void OnRightHeadButtonClicked()
        {
            if (SelectionState == DeviceTabView.Selection.ALL)
            {
                UpdateState(DeviceTabView.Selection.SELECTED);
            }
            else
            {
                UpdateState(DeviceTabView.Selection.ALL);
            }
        }

        public void OnSearchTxtChanged()
        {
            UpdateDeviceAndGroupListView();
        }

        /// <summary>
        /// The right button shows the mode the next click will switch to, so it reads "Selected"
        /// while all entries are listed.
        /// </summary>
        private void UpdateState(DeviceTabView.Selection newState)
        {
            switch (newState)
            {
                case DeviceTabView.Selection.ALL:
                    ParentTab.RightHeadButton.Text = "Selected";
                    break;
                case DeviceTabView.Selection.SELECTED:
                    ParentTab.RightHeadButton.Text = "All";
                    break;
            }
            SelectionState = newState;
            UpdateDeviceAndGroupListView();
        }

        /// <summary>
        /// A match needs both the same runtime type and the same Id, so a group and a device that
        /// share an Id are kept apart; selecting a group here changes only the group's own flag,
        /// not its devices.
        /// </summary>
        public async Task OnDeviceEnabled(IGenericReportingViewable device, bool enabled)
        {
            foreach (IGenericReportingViewable baseDevice in DevicesAndGroups)
            {
                if (baseDevice.GetType() == device.GetType() && baseDevice.Id == device.Id)
                {
                    // It is a device and it matches us
                    baseDevice.IsSelected = enabled;
                }
            }
            // The parent tab is told after every matching entry has been updated.
            await ParentTab.HandleDeviceSelectionChanged();
        }

        /// <summary>
        /// The rebuild is only queued on the main thread, so the returned task does not wait for
        /// the list to be refilled.
        /// </summary>
        public async Task ReloadDataAsync()
        {
            UpdateDeviceAndGroupListView();
            await Task.Yield();
        }
    }

    /// <summary>
    /// Builds a group row: translated group name in the left half, a Switch in the third quarter
    /// and a "&gt;" button in the last quarter that opens that group's devices.
    /// </summary>
    public class DeviceGroupListEntry : RelativeLayout
    {
        public const int HEIGHT = 40;

        public Switch CheckBox { get; private set; }
        public DeviceGroup DeviceGroup { get; private set; }

        public DeviceGroupListEntry(DeviceGroup deviceGroup, DeviceGroupState deviceGroupState, GenericReportingContainer parentContainer)
        {
            HeightRequest = DeviceGroupListEntry.HEIGHT;
            DeviceGroup = deviceGroup;

            // Label
            Label deviceLabel = new Label
            {
                Text = LanguageTools.TranslateStringFromJSON(deviceGroup.Name),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,

                FontFamily = FontService.GetNative(parentContainer.FontFamily),
                FontSize = UITools.CalculateFontSize(parentContainer),
                TextColor = Color.FromHex(DefaultColors.TripDeviceGroup),

                LineBreakMode = LineBreakMode.MiddleTruncation,
            };
            // The label is half the parent width and a fixed 40 high; middle truncation shortens
            // long names so they stay inside that half.
            Children.Add(deviceLabel, null, null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.50; }), Constraint.Constant(DeviceGroupListEntry.HEIGHT));
            deviceLabel.VerticalTextAlignment = TextAlignment.Center;

            // Checkbox
            CheckBox = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsToggled = deviceGroup.IsSelected
            };
            // The switch's new value goes to DeviceGroupState, which applies it to the group and
            // to every device in it.
            CheckBox.Toggled += async (sender, evArgs) => { await deviceGroupState.OnDeviceGroupEnabled(deviceGroup, CheckBox.IsToggled); };
            // Example: a row 400 wide puts the switch at x = 200 with width 100 and the button at
            // x = 300 with width 100.
            Children.Add(CheckBox, Constraint.RelativeToParent((parent) => { return parent.Width * 0.50; }), null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; }), Constraint.Constant(DeviceGroupListEntry.HEIGHT));

            // Selection Button
            Button selectBtn = new Button
            {
                Text = ">",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = UITools.CalculateFontSize(parentContainer),
                TextColor = Color.FromHex(DefaultColors.DeviceListGroupIcon),
                BackgroundColor = Color.Transparent
            };
            // The button opens a DeviceState limited to this group.
            selectBtn.Command = new Command(() => { deviceGroupState.OnDeviceGroupClicked(deviceGroup); });
            Children.Add(selectBtn, Constraint.RelativeToParent((parent) => { return parent.Width * 0.75; }), null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.25; }), Constraint.Constant(DeviceGroupListEntry.HEIGHT));
        }
    }

    /// <summary>
    /// Lists groups sorted by name and adds them in pages of LIMIT rows as the user scrolls.
    /// </summary>
    public class DeviceGroupState : DeviceTabState, TabState
    {
        private const int LIMIT = 50;

        private DeviceTabView ParentTab { get; set; }
        private DeviceTabView.Selection SelectionState { get; set; }
        private StackLayout ContentStack { get; set; }
        /// <summary>
        /// Keyed by group name, so the SortedDictionary orders groups by name and keeps only one
        /// group per name.
        /// </summary>
        private SortedDictionary<string, DeviceGroup> Groups { get; set; } = new SortedDictionary<string, DeviceGroup>();
        /// <summary>
        /// Snapshot of the sorted keys, so a page position maps directly to an index here.
        /// </summary>
        private string[] GroupNames { get; set; }
        /// <summary>
        /// Index in GroupNames where the next page starts scanning, set by LoadMoreData.
        /// </summary>
        volatile private int CurrentOffset = 0;
        private EventHandler<ScrolledEventArgs> ScrollHandler;


        public DeviceGroupState(DeviceTabView parentTab)
        {
            ParentTab = parentTab;

            ContentStack = new StackLayout();
            ContentStack.Padding = new Thickness(0);
            ContentStack.VerticalOptions = LayoutOptions.Start;

            foreach (DeviceGroup deviceGroup in ParentTab.GenericReportingConfigView.DeviceGroups)
            {
                // When two groups share a name, only the first one seen is kept; Add would throw
                // on the duplicate key.
                if (!Groups.ContainsKey(deviceGroup.Name))
                {
                    Groups.Add(deviceGroup.Name, deviceGroup);
                }
            }

            GroupNames = Groups.Keys.ToArray();

            // The handler is attached in Enter and removed in Leave, so only the active
            // DeviceGroupState listens to the shared ScrollView.
            ScrollHandler = (sender, e) =>
            {
                // remainingSpace is the largest possible scroll offset; example: content 2000 high
                // in a view 800 high gives 1200, so scrolling past 1199 loads the next page.
                ScrollView expected_sender = sender as ScrollView;
                double remainingSpace = expected_sender.ContentSize.Height - expected_sender.Height;

                // remainingSpace > 0 means the content overflows the view; while everything fits,
                // scrolling never loads more.
                if (remainingSpace - 1.0 < e.ScrollY && remainingSpace > 0.0)
                {
                    // The page is loaded directly in the scroll callback, and once CurrentOffset
                    // reaches the end of GroupNames the call adds nothing.
                    LoadMoreData(CurrentOffset, LIMIT);
                }
            };
        }

        public void Enter()
        {
            ParentTab.LeftHeadButton.Text = ParentTab.Config.DevicesText;
            UpdateState(DeviceTabView.Selection.ALL);
            // Detaching before attaching keeps repeated Enter calls from subscribing the same
            // handler twice.
            ParentTab.ScrollContent.Scrolled -= ScrollHandler;
            ParentTab.ScrollContent.Scrolled += ScrollHandler;
            ParentTab.ScrollContent.Content = ContentStack;
        }

        /// <summary>
        /// Sets the right button to the configured text for the other mode, then rebuilds from the
        /// first page.
        /// </summary>
        private void UpdateState(DeviceTabView.Selection newState)
        {
            switch (newState)
            {
                case DeviceTabView.Selection.ALL:
                    ParentTab.RightHeadButton.Text = ParentTab.Config.SelectedText;
                    break;
                case DeviceTabView.Selection.SELECTED:
                    ParentTab.RightHeadButton.Text = ParentTab.Config.AllText;
                    break;
            }
            SelectionState = newState;
            UpdateDeviceGroupListView();
        }

        /// <summary>
        /// Clears the rows and loads only the first page; later pages come from the scroll handler.
        /// </summary>
        private void UpdateDeviceGroupListView()
        {
            ParentTab.GenericReportingConfigView.ToggleActivityIndicator(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                ContentStack.Children.Clear();
                LoadMoreData(0, LIMIT);

                await Task.Yield();
                // This is the last thing to be done and it can be considered the 'callback'.
                ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
            });
        }

        /// <summary>
        /// limit counts rows added, not indices scanned, because each skipped group raises the loop
        /// bound by one; the loop also stops at the end of GroupNames.
        /// </summary>
        private void LoadMoreData(int offset, int limit)
        {
            int missedItems = 0;
            int i;
            // Example: offset 0, limit 50, with 10 of the first 60 groups filtered out: i runs 0
            // to 59, 50 rows are added and CurrentOffset becomes 60.
            for (i = offset; i < offset + limit + missedItems && i < GroupNames.Length; i++)
            {
                DeviceGroup deviceGroup = Groups[GroupNames[i]];

                if (!string.IsNullOrWhiteSpace(ParentTab.SearchTxt.Text) && !deviceGroup.Name.ToLower().Contains(ParentTab.SearchTxt.Text.ToLower()))
                {
                    missedItems++;
                    continue;
                }
                if (SelectionState == DeviceTabView.Selection.SELECTED && !deviceGroup.IsSelected)
                {
                    missedItems++;
                    continue;
                }
                DeviceGroupListEntry deviceEntry = new DeviceGroupListEntry(deviceGroup, this, ParentTab.GenericReportingConfigView.Container);
                ContentStack.Children.Add(deviceEntry);
            }
            // i is the first index not yet scanned, so the next scroll continues from there
            // without repeating or skipping groups.
            CurrentOffset = i;
        }

        /// <summary>
        /// Matches by Id only, and applies the new value to the group and to each of its devices,
        /// so a DeviceState built later shows those devices with the same switch position.
        /// </summary>
        public async Task OnDeviceGroupEnabled(IGenericReportingViewable deviceGroup, bool enabled)
        {
            // Check all groups for matching ones
            foreach (KeyValuePair<string, DeviceGroup> entry in Groups)
            {
                if (entry.Value.Id == deviceGroup.Id)
                {
                    // It is a group and it matches us
                    entry.Value.IsSelected = enabled;
                    // Now apply this state on every device in this group
                    foreach (DeviceDto device in entry.Value.Devices)
                    {
                        device.IsSelected = enabled;
                    }
                }
            }
            await ParentTab.HandleDeviceSelectionChanged();
        }

        /// <summary>
        /// "&lt; " is prefixed after ChangeState, so it is added to whatever head text is set once
        /// the change has happened.
        /// </summary>
        public void OnDeviceGroupClicked(IGenericReportingViewable deviceGroup)
        {
            ParentTab.ChangeState(new DeviceState(ParentTab, deviceGroup));
            // The prefix marks that the device list was opened from a group and is removed again
            // in OnLeftHeadButtonClicked.
            ParentTab.LeftHeadButton.Text = "< " + ParentTab.LeftHeadButton.Text;
        }

        public void Leave()
        {
            ParentTab.ScrollContent.Scrolled -= ScrollHandler;
        }

        public void OnLeftHeadButtonClicked()
        {
            // A null group makes the new DeviceState list the devices of every group.
            ParentTab.ChangeState(new DeviceState(ParentTab, null));
            // The prefix is removed only when present, so clicking again without it leaves the
            // text as it is.
            if (ParentTab.LeftHeadButton.Text.StartsWith("< ", StringComparison.CurrentCulture))
            {
                ParentTab.LeftHeadButton.Text = ParentTab.LeftHeadButton.Text.Substring(2);
            }
        }

        public void OnRightHeadButtonClicked()
        {
            if (SelectionState == DeviceTabView.Selection.ALL)
            {
                UpdateState(DeviceTabView.Selection.SELECTED);
            }
            else
            {
                UpdateState(DeviceTabView.Selection.ALL);
            }
        }

        public void OnSearchTxtChanged()
        {
            UpdateDeviceGroupListView();
        }

        public async Task ReloadDataAsync()
        {
            UpdateDeviceGroupListView();
            await Task.Yield();
        }
    }

    /// <summary>
    /// Builds a device row: the name label spans 90% of the width and the switch starts at 80%, so
    /// their right parts overlap.
    /// </summary>
    public class DeviceListEntry : RelativeLayout
    {
        public const int HEIGHT = 40;

        public Switch CheckBox { get; private set; }
        public IGenericReportingViewable Device { get; private set; }

        public DeviceListEntry(IGenericReportingViewable device, DeviceState deviceState, GenericReportingContainer parentContainer)
        {
            HeightRequest = DeviceListEntry.HEIGHT;
            Device = device;

            // Label
            Label deviceLabel = new Label
            {
                Text = Device.Name + "  ",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,

                FontFamily = FontService.GetNative(parentContainer.FontFamily),
                FontSize = UITools.CalculateFontSize(parentContainer),
                TextColor = Color.FromHex(parentContainer.TextColor),

                LineBreakMode = LineBreakMode.MiddleTruncation,
                Margin = new Thickness(5, 1),

            };
            Children.Add(deviceLabel, null, null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.90; }), Constraint.Constant(DeviceListEntry.HEIGHT));
            deviceLabel.VerticalTextAlignment = TextAlignment.Center;

            // Checkbox
            CheckBox = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsToggled = device.IsSelected,
                Margin = new Thickness(2),
            };
            // The switch passes the device and its new value to DeviceState, which matches devices
            // by name.
            CheckBox.Toggled += async (sender, evArgs) => { await deviceState.OnDeviceEnabled(Device, CheckBox.IsToggled); };
            Children.Add(CheckBox, Constraint.RelativeToParent((parent) => { return parent.Width * 0.80; }), null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.20; }), Constraint.Constant(DeviceListEntry.HEIGHT));
        }
    }

    /// <summary>
    /// Builds a row for either a group or a device with the same label and switch layout; the name
    /// is shown as stored, without translation.
    /// </summary>
    public class DeviceOrGroupListEntry : RelativeLayout
    {
        public const int HEIGHT = 40;

        public Switch CheckBox { get; private set; }
        public IGenericReportingViewable DeviceOrGroup { get; private set; }

        public DeviceOrGroupListEntry(IGenericReportingViewable deviceOrGroup, DeviceAndGroupState deviceAndGroupState, GenericReportingContainer parentContainer)
        {
            HeightRequest = DeviceOrGroupListEntry.HEIGHT;
            DeviceOrGroup = deviceOrGroup;

            // Label
            Label dogLabel = new Label
            {
                Text = DeviceOrGroup.Name,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,

                FontFamily = FontService.GetNative(parentContainer.FontFamily),
                FontSize = UITools.CalculateFontSize(parentContainer),
                TextColor = Color.FromHex(parentContainer.TextColor),
            };
            Children.Add(dogLabel, null, null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.90; }), Constraint.Constant(DeviceOrGroupListEntry.HEIGHT));
            dogLabel.VerticalTextAlignment = TextAlignment.Center;

            // Checkbox
            CheckBox = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsToggled = DeviceOrGroup.IsSelected
            };
            // DeviceAndGroupState matches entries by type and Id, so a group row changes only the
            // group's flag.
            CheckBox.Toggled += async (sender, evArgs) => { await deviceAndGroupState.OnDeviceEnabled(DeviceOrGroup, CheckBox.IsToggled); };
            Children.Add(
                CheckBox, Constraint.RelativeToParent((parent) => { return parent.Width * 0.80; }), null,
                Constraint.RelativeToParent((parent) => { return parent.Width * 0.20; }), Constraint.Constant(DeviceOrGroupListEntry.HEIGHT));
        }
    }

    /*
     * Shows the devices for the selected group. If no group is selected then retrieve all devices.
     */
    public class DeviceState : DeviceTabState, TabState
    {
        /// <summary>
        /// Number of rows added per page by LoadMoreData.
        /// </summary>
        private const int LIMIT = 50;

        private DeviceTabView ParentTab { get; set; }
        private DeviceTabView.Selection SelectionState { get; set; }
        private StackLayout ContentStack { get; set; }
        /// <summary>
        /// Null means devices from every group are listed.
        /// </summary>
        private IGenericReportingViewable DeviceGroup { get; set; }
        /// <summary>
        /// Keyed by device name, sorted by it, with one device per name, so a device found in
        /// several groups is listed once.
        /// </summary>
        private SortedDictionary<string, DeviceDto> Devices { get; set; }
        private string[] DeviceNames { get; set; }
        volatile private int CurrentOffset = 0;
        private EventHandler<ScrolledEventArgs> ScrollHandler;

        public DeviceState(DeviceTabView parentTab, IGenericReportingViewable deviceGroup)
        {
            ParentTab = parentTab;
            DeviceGroup = deviceGroup;

            ContentStack = new StackLayout();
            ContentStack.Padding = new Thickness(0);
            ContentStack.VerticalOptions = LayoutOptions.Start;

            Devices = new SortedDictionary<string, DeviceDto>();

            List<DeviceGroup> deviceGroups = ParentTab.GenericReportingConfigView.DeviceGroups;
            foreach (DeviceGroup eachDeviceGroup in deviceGroups)
            {
                // With no group given every group passes; otherwise only the group with the same
                // Id contributes devices.
                if (DeviceGroup == null || eachDeviceGroup.Id == DeviceGroup.Id)
                {
                    foreach (DeviceDto device in eachDeviceGroup.Devices)
                    {

                        // The first device seen with a given name wins, and later devices with
                        // that name are dropped.
                        if (!Devices.ContainsKey(device.Name))
                        {
                            Devices.Add(device.Name, device);
                        }
                    }
                }
                
            }
            // Sorted snapshot of the names, used as the page index in LoadMoreData.
            DeviceNames = Devices.Keys.ToArray();


            // The handler is attached in Enter and removed in Leave, so only the active
            // DeviceState is subscribed to the shared ScrollView.
            ScrollHandler = (sender, e) =>
            {
                ScrollView expected_sender = sender as ScrollView;
                double remainingSpace = expected_sender.ContentSize.Height - expected_sender.Height;

                // Same bottom-of-scroll check as in DeviceGroupState, but here the page is loaded
                // on the main thread with the indicator shown.
                if (remainingSpace - 1.0 < e.ScrollY && remainingSpace > 0.0)
                {
                    ParentTab.GenericReportingConfigView.ToggleActivityIndicator(true);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        LoadMoreData(CurrentOffset, LIMIT);

                        await Task.Yield();
                        ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
                    });
                }
            };
        }

        public void Enter()
        {
            ParentTab.LeftHeadButton.Text = ParentTab.Config.GroupsText;
            UpdateState(DeviceTabView.Selection.ALL);
            // Detach before attach so the handler is never subscribed twice, even if Enter runs
            // again.
            ParentTab.ScrollContent.Scrolled -= ScrollHandler;
            ParentTab.ScrollContent.Scrolled += ScrollHandler;
            ParentTab.ScrollContent.Content = ContentStack;
        }

        private void UpdateDeviceListView()
        {
            ParentTab.GenericReportingConfigView.ToggleActivityIndicator(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Starts again from the first page after each search or mode change, without any
                // rebuild counter.
                ContentStack.Children.Clear();
                LoadMoreData(0, LIMIT);

                await Task.Yield();
                // This is the last thing to be done and it can be considered the 'callback'.
                ParentTab.GenericReportingConfigView.ToggleActivityIndicator(false);
            });
        }

        /// <summary>
        /// Same paging rule as DeviceGroupState.LoadMoreData: skipped devices widen the scan so
        /// that up to limit rows are added, and CurrentOffset ends on the first unscanned index.
        /// </summary>
        private void LoadMoreData(int offset, int limit)
        {
            int missedItems = 0;
            int i;
            for (i = offset; i < offset + limit + missedItems && i < DeviceNames.Length; i++)
            {
                DeviceDto device = Devices[DeviceNames[i]];

                if (!string.IsNullOrWhiteSpace(ParentTab.SearchTxt.Text) && !device.Name.ToLower().Contains(ParentTab.SearchTxt.Text.ToLower()))
                {
                    missedItems++;
                    continue;
                }
                if (SelectionState == DeviceTabView.Selection.SELECTED && !device.IsSelected)
                {
                    missedItems++;
                    continue;
                }
                DeviceListEntry deviceEntry = new DeviceListEntry(device, this, ParentTab.GenericReportingConfigView.Container);
                ContentStack.Children.Add(deviceEntry);
            }
            CurrentOffset = i;
        }

        public void Leave()
        {
            ParentTab.ScrollContent.Scrolled -= ScrollHandler;
        }

        /// <summary>
        /// Returns to the paged group list.
        /// </summary>
        public void OnLeftHeadButtonClicked()
        {
            ParentTab.ChangeState(new DeviceGroupState(ParentTab));
        }

        public void OnRightHeadButtonClicked()
        {
            if (SelectionState == DeviceTabView.Selection.ALL)
            {
                UpdateState(DeviceTabView.Selection.SELECTED);
            }
            else
            {
                UpdateState(DeviceTabView.Selection.ALL);
            }
        }

        public void OnSearchTxtChanged()
        {
            UpdateDeviceListView();
        }

        private void UpdateState(DeviceTabView.Selection newState)
        {
            switch (newState)
            {
                case DeviceTabView.Selection.ALL:
                    ParentTab.RightHeadButton.Text = ParentTab.Config.SelectedText;
                    break;
                case DeviceTabView.Selection.SELECTED:
                    ParentTab.RightHeadButton.Text = ParentTab.Config.AllText;
                    break;
            }
            SelectionState = newState;
            UpdateDeviceListView();
        }

        /// <summary>
        /// Matches by name rather than Id; since Devices is keyed by name, at most one entry
        /// changes, and then the parent tab is told.
        /// </summary>
        public async Task OnDeviceEnabled(IGenericReportingViewable device, bool enabled)
        {
            foreach (string deviceName in Devices.Keys)
            {
                if (deviceName == device.Name)
                {
                    Devices[deviceName].IsSelected = enabled;
                }
            }
            await ParentTab.HandleDeviceSelectionChanged();
        }

        /// <summary>
        /// Only queues the rebuild; the returned task does not wait for the rows to be added.
        /// </summary>
        public async Task ReloadDataAsync()
        {
            UpdateDeviceListView();
            await Task.Yield();
        }
    }

}
