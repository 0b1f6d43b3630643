/*
 * Builds a searchable, checkable tree of device groups and devices so the user can pick one device
 * or several. Init resolves the services and builds the content. CreateUIbyContainer then creates
 * the search box and the SfTreeView, and LoadData fetches the groups in the background.
 * LoadDeviceGroupTree turns the groups into nodes on the main thread. It keeps the top-level nodes
 * in _rootNodes and every node in the flat list _nodes, which searches walk. Typing restarts a 500
 * ms one-shot timer before SearchAndExpandTree runs. Checking nodes edits SelectedDevices, and
 * every change to it raises OnSelectedDeviceChangeCallback.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Utils;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using NorsaLix.BaseKit.Views.ViewElements;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.TreeView;
using XLabs.Ioc;
using Xamarin.Forms;
using FlexDirection = Xamarin.Forms.FlexDirection;

#endregion

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Selection view whose layout, texts, colours and selection mode all come from the
    /// DeviceSelectionViewContainer passed in.
    /// </summary>
    public class DeviceSelectionView : BaseView
    {
        #region Constructors and Destructors

        protected DeviceSelectionViewContainer _container;
        /// <summary>
        /// Node of the selected device; after loading, it and all its ancestors are expanded.
        /// </summary>
        private TreeViewNode _selectedNode;
        protected SfTreeView _deviceGroupTree;
        /// <summary>
        /// Group node whose Id equals _container.RootNode; it stays null when RootNode is 0 or no
        /// loaded group matches.
        /// </summary>
        private TreeViewNode _rootNode;
        /// <summary>
        /// Every group and device node in creation order; searches walk this list, and the first
        /// match becomes the scroll target.
        /// </summary>
        private List<ISearchService> _nodes;
        /// <summary>
        /// Top-level group nodes, kept so a search can clear the tree and re-add the full set
        /// before filtering.
        /// </summary>
        private List<TreeViewNode> _rootNodes;
        /// <summary>
        /// Node scrolled into view after a search.
        /// </summary>
        private ISearchService nodeToPositon;
        private FlexLayout flexLayout;
        private RefreshView refreshView = new RefreshView();
        private DeviceDto _currentDevice;
        private ObservableCollection<DeviceDto> _selectedDevices;
        private SfTextInputLayout _searchBox;
        /// <summary>
        /// The timer, timerLock and textboxChangeTimeout together debounce typing; the timer is
        /// replaced only under the lock.
        /// </summary>
        private Timer timer;
        private readonly object timerLock = new object();
        private int textboxChangeTimeout = 500;
        private string initialSearchText;
        /// <summary>
        /// Set while the debounce callback runs; text changes and further callbacks are ignored
        /// during that time.
        /// </summary>
        private bool blockTextChangedHandler;
        private bool _multipleDevices;

        /// <summary>
        /// Raised on every add, remove or clear of SelectedDevices, so one user action can invoke
        /// it more than once.
        /// </summary>
        public Action OnSelectedDeviceChangeCallback;

        /// <summary>
        /// Only prepares the pull-to-refresh wrapper; no content exists until Init is called.
        /// </summary>
        public DeviceSelectionView(DeviceSelectionViewContainer container, DeviceSelection selection, DeviceDto currentDevice = null)
        {
            DeviceSelection = selection;
            _currentDevice = currentDevice;
            _container = container;
            AppId = AppDataContext.CurrentApp.Id;
            CreatePullToRefreshView();
        }
        #endregion

        #region Properties
        protected ITMatixClient NorsaLixClient { get; private set; }
        private DeviceDto SelectedDevice { get; set; }
        protected ApplicationData ApplicationDataObj { get; private set; }
        private string AppId { get; set; }
        private DeviceSelection DeviceSelection { get; set; }
        private List<DeviceGroup> DeviceGroups { get; set; }
        /// <summary>
        /// Created on first access so the CollectionChanged handler is attached before any device
        /// is added.
        /// </summary>
        public ObservableCollection<DeviceDto> SelectedDevices
        {
            get
            {
                if (_selectedDevices == null)
                {
                    _selectedDevices = new ObservableCollection<DeviceDto>();
                    _selectedDevices.CollectionChanged += _selectedDevices_CollectionChanged;
                }
                return _selectedDevices;
            }
            private set => _selectedDevices = value;
        }
        #endregion

        #region Public-Methods

        /// <summary>
        /// The refresh command reloads with fromCache false. IsRefreshing is reset as soon as Init
        /// returns, while the data load started inside Init is still running in the background.
        /// </summary>
        private void CreatePullToRefreshView()
        {
            ICommand myCommand = new Command(() =>
            {
                refreshView.IsRefreshing = true;
                Init(false);
                refreshView.IsRefreshing = false;
            });
            refreshView.Command = myCommand;
            var scrollView = new ScrollView();
            flexLayout = new FlexLayout();
            scrollView.Content = flexLayout;
            refreshView.Content = scrollView;
        }

        /// <summary>
        /// Services are resolved again on every call, and the whole content is rebuilt; fromCache
        /// false makes the first fetch bypass the cache.
        /// </summary>
        public void Init(bool fromCache = true)
        {
            ApplicationDataObj = Resolver.Resolve<ApplicationData>();
            NorsaLixClient = Resolver.Resolve<ITMatixClient>();
            Content = CreateUIbyContainer(fromCache);
        }

        /// <summary>
        /// Only stored; it is applied after LoadDeviceGroupTree has built the nodes.
        /// </summary>
        public void SetSearchText(string text)
        {
            this.initialSearchText = text;
        }

        #endregion

        #region Methods

        /// <summary>
        /// _nodes and _rootNodes are replaced so that a reload does not keep nodes from an earlier
        /// tree. The tree is added empty and filled later on the main thread.
        /// </summary>
        private View CreateUIbyContainer(bool fromCache)
        {
            _nodes = new List<ISearchService>();
            _rootNodes = new List<TreeViewNode>();

            var stackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex(DefaultColors.ActivityIndicatorBackground),
                Orientation = StackOrientation.Vertical
            };
            // Replaces the background colour set in the initializer above with the container
            // style.
            stackLayout.BackgroundColor = Color.FromHex(_container.Style.BackgroundColor);

            _searchBox = new SfTextInputLayout();
            _searchBox.Hint = _container.SearchHint;
            _searchBox.HelperText = _container.SearchHelp;
            _searchBox.EnableHintAnimation = true;
            _searchBox.InputView = new Entry();
            (_searchBox.InputView as Entry).Completed += DeviceSelectionPage_Completed;
            (_searchBox.InputView as Entry).TextChanged += Entry_TextChanged;

            if (!string.IsNullOrEmpty(_container.Style.CheckBoxColor)) _searchBox.FocusedColor =
            Color.FromHex(_container.Style.CheckBoxColor);

            stackLayout.Children.Add(_searchBox);

            _deviceGroupTree = new SfTreeView();
            _deviceGroupTree.ItemTemplateContextType = ItemTemplateContextType.Item;

            _deviceGroupTree.BackgroundColor = Color.FromHex(_container.Style.BackgroundColor);
            // Individual mode does not cascade checks; in multiple selection the NodeChecked
            // handler pushes a group's state to its direct children itself.
            _deviceGroupTree.CheckBoxMode = CheckBoxMode.Individual;
            _deviceGroupTree.NodeChecked += _deviceGroupTree_NodeChecked;

            _deviceGroupTree.ExpandActionTarget = ExpandActionTarget.Node;
            _deviceGroupTree.NodeExpanded += _deviceGroupTree_NodeExpanded;
            _deviceGroupTree.IsScrollBarVisible = true;
            _deviceGroupTree.NodePopulationMode = TreeNodePopulationMode.Instant;

            // Picks the item template for single or multiple selection.
            if (!_container.IsMultipleDeviceSelection)
            {
                _deviceGroupTree.ItemTemplate = new SingleDeviceTemplateSelector(_container);
            }
            else
            {
                _deviceGroupTree.ItemTemplate = new MultiDeviceTemplateSelector(_container);
            }

            LoadData(fromCache);
            stackLayout.Children.Add(_deviceGroupTree);

            // With CanRefresh the layout is wrapped in the shared RefreshView; otherwise the bare
            // layout is the content.
            if(_container.CanRefresh)
            {
                return ReturnPullToRefreshcontent(stackLayout);
            }
            return stackLayout;
        }

        /// <summary>
        /// Each real change restarts the 500 ms one-shot timer, so typing "a" then "b" quickly
        /// gives one search 500 ms after "b". The new text is trimmed before it is compared, so
        /// going from "ab" to "ab " matches the old value and the timer is not restarted.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (blockTextChangedHandler) return;
            var text = e.NewTextValue.Trim();

            if (e.OldTextValue != text)
            {
                lock (timerLock)
                {
                    if (timer == null)
                    {
                        this.timer = new Timer(this.TimerCallback,
                              text,
                              textboxChangeTimeout,
                              0);
                    }
                    else
                    {
                        this.timer.Change(textboxChangeTimeout, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. It disposes and clears the timer under the lock so the
        /// next keystroke creates a fresh one, then posts the search to the main thread because it
        /// changes the tree and search box.
        /// </summary>
        private void TimerCallback(object state)
        {
            if (blockTextChangedHandler) return;
            blockTextChangedHandler = true;
            lock (timerLock)
            {
                timer?.Dispose();
                timer = null;
            }
            (_searchBox.InputView as Entry).Text.Trim();
            Device.BeginInvokeOnMainThread(() =>
            {
                SearchAndExpandTree(_searchBox.InputView as Entry);
                PositionToFirstFoundNode();
            });
            blockTextChangedHandler = false;
        }

        /// <summary>
        /// The same flexLayout is reused on every Init, so it is cleared first and only the newest
        /// layout is shown.
        /// </summary>
        private View ReturnPullToRefreshcontent(StackLayout content)
        {
            flexLayout.Children.Clear();
            flexLayout.Children.Add(content);
            return refreshView;
        }
        /// <summary>
        /// Updates the UI of every descendant of the expanded node, not only its direct children.
        /// </summary>
        private void _deviceGroupTree_NodeExpanded(object sender, NodeExpandedCollapsedEventArgs e)
        {
            RefreshNode(e.Node as SearchableTreeViewNode);
        }

        /// <summary>
        /// Depth-first walk that casts each child to SearchableTreeViewNode.
        /// </summary>
        private void RefreshNode(SearchableTreeViewNode node)
        {
            foreach (var childnode in node.ChildNodes)
            {
                (childnode as SearchableTreeViewNode).UpdateUI();
                RefreshNode(childnode as SearchableTreeViewNode);
            }
        }

        /// <summary>
        /// Scrolls to whichever node the last search chose, and is queued on the main thread behind
        /// any UI work already posted.
        /// </summary>
        private void PositionToFirstFoundNode()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _deviceGroupTree.BringIntoView(nodeToPositon, false, true, Syncfusion.XForms.TreeView.ScrollToPosition.MakeVisible);
            }
            );
        }

        /// <summary>
        /// Pressing Enter searches at once, without the debounce delay.
        /// </summary>
        private void DeviceSelectionPage_Completed(object sender, EventArgs e)
        {
            SearchAndExpandTree(sender);
            PositionToFirstFoundNode();
        }

        /// <summary>
        /// Resets the tree to all root nodes, collapses it and runs SearchFor on every node in
        /// _nodes. It counts the matches and takes the first match as the scroll target, falling
        /// back to _nodes[0]. For example, three matches give the helper text "3 Results", and zero
        /// matches show NothingFoundText when that text is set. Empty search text restores
        /// SearchHelp and skips the pruning.
        /// </summary>
        private void SearchAndExpandTree(object sender)
        {
            _deviceGroupTree.Nodes.Clear();
            _searchBox.HelperText = string.IsNullOrEmpty(_container.SearchHelp) ? "Search ongoing..." : _container.SearchHelp;
            for (int i = 0; i < _rootNodes.Count; i++)
            {
                _deviceGroupTree.Nodes.Add(_rootNodes[i]);
            }
            var text = (sender as Entry).Text;
            _deviceGroupTree.CollapseAll();
            _deviceGroupTree.RefreshView();
            int results = 0;
            var resultFirstFound = false;
            // With no nodes the previous scroll target is kept, which can still be null.
            if (_nodes.Count != 0)
            {
                nodeToPositon = _nodes[0];
            }
            for (int i = 0; i < _nodes.Count; i++)
            {
                _nodes[i].SearchFor(text, sender);

                if (_nodes[i].MatchingSearch)
                {
                    results++;
                    if (!resultFirstFound)
                    {
                        nodeToPositon = _nodes[i];
                        resultFirstFound = true;
                    }
                }
            }

            if (results == 0 && !string.IsNullOrEmpty(_container.NothingFoundText))
            {
                _searchBox.HelperText = _container.NothingFoundText;
            }
            else
            {
                _searchBox.HelperText = results.ToString() + " Results";
            }

            // Placed after the result message so an empty search always ends with the plain help
            // text.
            if (string.IsNullOrEmpty(text))
            {
                _searchBox.HelperText = _container.SearchHelp;
                return;
            }


            List<TreeViewNode> NodestoRemove = new List<TreeViewNode>();

            // When a root group is configured and the displayed roots are limited, nothing is
            // pruned here; the method only looks for the selected device under _rootNode.
            if (_rootNode != null && _container.DisplayedRootDeviceGroups != null)
            {
                SearchSelectedDeviceinSubTree(_rootNode);
                return;
            }

            // Removal is collected first, because removing by index while looping forward would
            // skip the node after each removal.
            for (int i = 0; i < _deviceGroupTree.Nodes.Count; i++)
            {
                if (!_deviceGroupTree.Nodes[i].IsExpanded)
                {
                    NodestoRemove.Add(_deviceGroupTree.Nodes[i]);
                }

            }

            for (int i = 0; i < NodestoRemove.Count; i++)
            {
                _deviceGroupTree.Nodes.Remove(NodestoRemove[i]);
            }

            _deviceGroupTree.RefreshView();
        }

        /// <summary>
        /// Starts the load on a background task and does not wait for it, so CreateUIbyContainer
        /// returns before any data arrives.
        /// </summary>
        private void LoadData(bool fromCache)
        {

            Task.Factory.StartNew(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
                await LoadDeviceGroupTree(fromCache);
                Device.BeginInvokeOnMainThread(() =>
                {
                });

            });
        }

        private void _btnRefresh_Clicked(object sender, EventArgs e)
        {
            Init(false);
        }

        /// <summary>
        /// In multiple selection, checking a group sets the same state on its direct children only
        /// and adds or removes their devices by Id. Checking a device toggles its membership by Id.
        /// In single selection, checking a node unchecks every other checked node and leaves
        /// SelectedDevices holding just that device. Unchecking in single mode leaves
        /// SelectedDevices unchanged.
        /// </summary>
        private void _deviceGroupTree_NodeChecked(object sender, NodeCheckedEventArgs e)
        {
            var result = _deviceGroupTree.GetCheckedNodes();

            if (_container.IsMultipleDeviceSelection)
            {
                if (e.Node.Content is DeviceGroup)
                {
                    foreach (var item in e.Node.ChildNodes)
                    {
                        item.IsChecked = e.Node.IsChecked;
                        if (item.Content is DeviceDto)
                        {

                            if (item.IsChecked == true)
                            {
                                // Duplicates are judged by device Id, not by object reference.
                                if (SelectedDevices.Count(d => d.Id == (item.Content as DeviceDto).Id) == 0)
                                {
                                    SelectedDevices.Add(item.Content as DeviceDto);
                                }
                            }
                            else if (SelectedDevices.Count(d => d.Id == (item.Content as DeviceDto).Id) > 0)
                            {
                                SelectedDevices.Remove(item.Content as DeviceDto);
                            }

                        }
                    }
                }
                else
                {
                    // Membership decides the toggle here, not the node's IsChecked value.
                    if (SelectedDevices.Count(d => d.Id == (e.Node.Content as DeviceDto).Id) == 0)
                    {
                        SelectedDevices.Add(e.Node.Content as DeviceDto);
                    }
                    else
                    {
                        SelectedDevices.Remove(e.Node.Content as DeviceDto);
                    }

                }
            }
            else
            {
                if (e.Node.IsChecked == true)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i] != e.Node)
                        {
                            result[i].IsChecked = false;
                        }
                        else
                        {
                            // Clear and then Add raise CollectionChanged twice, so the callback
                            // runs twice for one check.
                            SelectedDevices.Clear();
                            if (SelectedDevices.Count(d => d.Id == (e.Node.Content as DeviceDto).Id) == 0)
                            {
                                SelectedDevices.Add(e.Node.Content as DeviceDto);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An error response returns quietly and leaves the tree empty. If the cached data yields
        /// no starting groups, the devices are fetched once more from the server. Node building
        /// runs on the main thread because it touches the tree and the selection.
        /// </summary>
        private async Task LoadDeviceGroupTree(bool fromCache)
        {
            var listResponse = await NorsaLixClient.GetDevicesAsync(AppId, fromCache);

            if (listResponse.IsError())
            {
                return;
            }

            var devWithParentId = GetRequiredDeviceGroupsFromResponse(listResponse);

            var startingNodes = GetStartingNodes(devWithParentId);

            // if the first try only gives us empty groups and we took the data from the cache, try again and this 
            // time take it from the server
            if (startingNodes.Count == 0 & fromCache)
            {
                listResponse = await NorsaLixClient.GetDevicesAsync(AppId, false);
                if (listResponse.IsError())
                {
                    return;
                }
                devWithParentId = GetRequiredDeviceGroupsFromResponse(listResponse);
                startingNodes = GetStartingNodes(devWithParentId);
            }

            // Must be set before the main-thread block below, because AddChildren reads
            // DeviceGroups to find child groups.
            DeviceGroups = devWithParentId;

            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("Started UI thread...");
                ApplicationDataObj.InitSelectedDevice(DeviceSelection, AppId, DeviceGroups);
                // Adds the current device to SelectedDevices if it is found in the loaded groups.
                SetCurrentDevice(_currentDevice, DeviceGroups);
                var currentDevice = _currentDevice;

                // Devices directly in a top-level group keep the response order, while devices in
                // nested groups are sorted by name in AddChildren.
                foreach (DeviceGroup sn in startingNodes)
                {
                    var node = new SearchableDeviceGroupTreeViewNode(_deviceGroupTree)
                    { Content = sn };

                    CheckIfRootNode(node, sn);

                    if (sn.Devices != null && sn.Devices.Count > 0)
                    {

                        for (int i = 0; i < sn.Devices.Count; i++)
                        {
                            var deviceNode = new SearchableDeviceTreeViewNode(_deviceGroupTree)
                            { Content = sn.Devices[i] };
                            if (currentDevice != null)
                            {
                                SetSelectedDevice(currentDevice, sn.Devices[i], deviceNode);
                            }
                            node.ChildNodes.Add(deviceNode);
                            this._nodes.Add(deviceNode);
                        }
                    }
                    AddChildren(node, sn);
                    _rootNodes.Add(node);
                    // A top-level group enters _nodes after its devices and its whole subtree, so
                    // a match inside the subtree is found before the group itself.
                    _nodes.Add(node);
                }

                for (int i = 0; i < _rootNodes.Count; i++)
                {
                    _deviceGroupTree.Nodes.Add(_rootNodes[i]);
                }
                _deviceGroupTree.RefreshView();
                // Expands the path down to the selected device so it is visible after loading.
                if (SelectedDevices.Count() > 0)
                { ExpandNodesRecursive(_selectedNode); }

                if (initialSearchText != null)
                {
                    (_searchBox.InputView as Entry).Text = initialSearchText;
                    Console.WriteLine("initial value" + initialSearchText);
                    SearchAndExpandTree(_searchBox.InputView);
                }
            });
        }

        /// <summary>
        /// Applies the root filter first. With ShowEmptyDeviceGroups every remaining group is
        /// returned sorted by name; otherwise only groups that hold devices themselves or anywhere
        /// below them are kept.
        /// </summary>
        private List<DeviceGroup> GetRequiredDeviceGroupsFromResponse(ListResponse<DeviceGroup> listResponse)
        {
            var devWithParentId = SelectVisibleDeviceGroups(listResponse.ResultList);
            if (_container.ShowEmptyDeviceGroups)
            {
                return devWithParentId.OrderBy(x => x.Name).ToList();
            }

            var allDevGroups = devWithParentId;

            // Here we select the actual groups we need with the help of an Recursive function
            var selectedDeviceGroups = new List<DeviceGroup>();

            foreach (var group in allDevGroups)
            {
                if (ShouldGroupBeAdded(group, allDevGroups))
                {
                    selectedDeviceGroups.Add(group);
                }
            }

            return selectedDeviceGroups.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// With a root list, top-level groups not in the list are dropped, while every group that
        /// has a parent is kept. For example, roots 1 and 2 with the list [1] keep group 1 and all
        /// child groups, but drop group 2.
        /// </summary>
        private List<DeviceGroup> SelectVisibleDeviceGroups(List<DeviceGroup> devGroups)
        {
            if (_container.DisplayedRootDeviceGroups != null)
            {
                return devGroups.Where(p => _container.DisplayedRootDeviceGroups.Contains(p.Id) || p.ParentId.HasValue).ToList();
            }
            return devGroups;
        }
        /// <summary>
        /// Starting groups are the listed Ids, which may be nested groups, or otherwise every group
        /// without a parent.
        /// </summary>
        private List<DeviceGroup> GetStartingNodes(List<DeviceGroup> devGroups)
        {
            if (_container.DisplayedRootDeviceGroups != null)
            {
                return devGroups.Where(p => _container.DisplayedRootDeviceGroups.Contains(p.Id)).ToList();
            }
            return devGroups.Where(g => !g.ParentId.HasValue).ToList();
        }

        /// <summary>
        /// Recursive test on the flat list. For example, empty group G with an empty child C whose
        /// own child D has two devices gives D true, so C is true and G is true. An empty group
        /// with no children gives false.
        /// </summary>
        private bool ShouldGroupBeAdded(DeviceGroup group, List<DeviceGroup> AllDeviceGroups)
        {
            if (group.Devices.Count != 0)
            {
                //if the group contains any devices
                return true;
            }
            var result = AllDeviceGroups.Where(c => c.ParentId == group.Id);

            if (result.Count() == 0)
            {
                return false;
            }

            if (result.Any(c => ShouldGroupBeAdded(c, AllDeviceGroups)))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Does nothing without a current device or any selected device. Among the children of the
        /// given node, only device nodes are compared with the first selected device's Id, and the
        /// first match is stored in _selectedNode.
        /// </summary>
        private void SearchSelectedDeviceinSubTree(TreeViewNode rootNode)
        {
            if (_currentDevice == null) { return; }

            foreach (var node in rootNode.ChildNodes)
            {
                if (node.Content is DeviceDto)
                {
                    if (SelectedDevices.Count() == 0) { return; }
                    if ((node.Content as DeviceDto).Id == SelectedDevices[0].Id)
                    {
                        _selectedNode = node;
                        return;
                    }
                    SearchSelectedDeviceinSubTree(node);
                }
            }

        }
        /// <summary>
        /// Expands the node and then each of its ancestors up to the top; a null node is ignored.
        /// </summary>
        public void ExpandNodesRecursive(TreeViewNode node)
        {
            if (node != null)
            {
                _deviceGroupTree.ExpandNode(node);
                if (node.ParentNode != null)
                {
                    ExpandNodesRecursive(node.ParentNode);
                }
            }
        }

        /// <summary>
        /// Builds the subtree depth-first, with child groups and their devices each sorted by name.
        /// Each group node enters _nodes before its devices and its own subgroups. In single
        /// selection, the device matching the first selected device is checked and stored as
        /// _selectedNode.
        /// </summary>
        private void AddChildren(SearchableTreeViewNode startingNode, DeviceGroup group)
        {
            foreach (var ch in DeviceGroups.Where(c => c.ParentId == group.Id).OrderBy(x => x.Name))
            {
                var node = new SearchableDeviceGroupTreeViewNode(_deviceGroupTree)
                { Content = ch };
                startingNode.ChildNodes.Add(node);

                _nodes.Add(node);

                CheckIfRootNode(node, ch);

                if (ch.Devices != null && ch.Devices.Count > 0)
                {
                    foreach (var dev in ch.Devices.OrderBy(x => x.Name))
                    {
                        var deviceNode = new SearchableDeviceTreeViewNode(_deviceGroupTree)
                        { Content = dev };
                        if (!_container.IsMultipleDeviceSelection)
                        {
                            if(SelectedDevices.Count() > 0)
                            {
                                SetSelectedDevice(SelectedDevices[0], dev, deviceNode);
                            }
                        }
                        node.ChildNodes.Add(deviceNode);

                        _nodes.Add(deviceNode);
                    }
                }
                AddChildren(node, ch);
            }
        }

        /// <summary>
        /// RootNode 0 means no root group is configured.
        /// </summary>
        private void CheckIfRootNode(SearchableDeviceGroupTreeViewNode node, DeviceGroup group)
        {
            if(_container.RootNode != 0 && group.Id == _container.RootNode)
            {
                _rootNode = node;
            }
        }

        /// <summary>
        /// Stops at the first group holding a device with the same Id. The instance from the loaded
        /// groups is added, not the object passed in.
        /// </summary>
        private void SetCurrentDevice(DeviceDto device, List<DeviceGroup> deviceGroups)
        {
            if (device == null)
            {
                return;
            }
            foreach (var group in deviceGroups)
            {
                foreach (var dev in group.Devices)
                {
                    if (dev.Id == device.Id)
                    {
                        AddCurrentDeviceToSelectedDevices(dev);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first device of the first group that has any devices, makes it current,
        /// selects it in ApplicationData and adds it to the selection.
        /// </summary>
        private void SetCurrentDeviceToFirstAvilableDevice(List<DeviceGroup> deviceGroups)
        {
            if (deviceGroups != null)
            {
                var newCurrentDevice = deviceGroups.FirstOrDefault(gr => gr.Devices.Count > 0).Devices[0];
                _currentDevice = newCurrentDevice;
                ApplicationDataObj.SelectDevice(AppId, newCurrentDevice);
                AddCurrentDeviceToSelectedDevices(newCurrentDevice);
            }
            
        }

        /// <summary>
        /// Null is ignored, and a device already present by Id is not added twice.
        /// </summary>
        private void AddCurrentDeviceToSelectedDevices(DeviceDto device)
        {
            if (device != null)
            {
                if (SelectedDevices.Count(d => d.Id == device.Id) == 0)
                {
                    SelectedDevices.Add(device);
                }
            }

        }

        /// <summary>
        /// Matches by Id, then records the node and shows it as checked.
        /// </summary>
        private void SetSelectedDevice(DeviceDto selected, DeviceDto deviceToCheck, TreeViewNode node)
        {
            if (selected != null && selected.Id == deviceToCheck.Id)
            {
                _selectedNode = node;
                node.IsChecked = true;
            }
        }

        private void _selectedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSelectedDeviceChangeCallback?.Invoke();
        }
        #endregion
    }
}
