/*
 * Shows the device groups under the container's DeviceGroupID as a tree and keeps the server in
 * step with edits made through a long-press popup (add child, add sibling, rename, delete).
 * GetDeviceGroupTree loads the groups synchronously, wraps them in a TreeItemViewModel and hands
 * it ImageNodeInfo_CollectionChanged, so adding or removing nodes saves or deletes groups through
 * the component service, while renames go through the UpdateItem callback. The popup actions act
 * on treeView.SelectedItem, which GroupOptions_Clicked sets first. The tree is built in the
 * constructor or, with loadTreeManually, only when LoadTree is called.
 */
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Views.ViewElements;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;
using NorsaLix.BaseKit.Pages;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using NorsaLix.BaseKit.Views.OnBoarding.TreeView;
using NorsaLix.BaseKit.Notifications;
using static NorsaLix.BaseKit.Views.ViewElements.TwoLevelPopup;
using Plugin.Media.Abstractions;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public class GroupManagementView : ComponentView<ComponentContainer, GroupManagementResponse, IOnBoardingComponentService>
    {
        /// <summary>
        /// Id of the group the tree hangs under; also the ParentId for a placeholder root and for
        /// new nodes whose parent has no saved group.
        /// </summary>
        private int _deviceGroupID;

        /// <summary>
        /// Group id whose node starts out checked; matched by the predicate handed to the view
        /// model.
        /// </summary>
        private int? selectedGroupId;
        private SfTreeView treeView;
        private TreeItemViewModel viewModel;
        /// <summary>
        /// Tree options that LoadTree sets; GetDeviceGroupTree and GetItemTemplate read them, so
        /// they must be set before the tree is built.
        /// </summary>
        private bool CheckboxSingleSelect = true;
        private bool ShowTreeWithCheckboxes = false;
        protected TwoLevelPopup _popupCrudView;
        private StackLayout _content;
        protected ApplicationData ApplicationDataObj { get; private set; }
        /// <summary>
        /// Pass loadTreeManually as true when the tree options must be set first; the caller then
        /// has to call LoadTree. The constructor body uses _content, which only OnCreateUIStructure
        /// creates.
        /// </summary>
        public GroupManagementView(ComponentContainer container, bool loadTreeManually = false) : base(container)
        {
            ApplicationDataObj = Resolver.Resolve<ApplicationData>();
            // Every NoConnectionMessage sent under "Notify" shows an offline notice on the page at
            // the top of the navigation stack.
            MessagingCenter.Subscribe<NoConnectionMessage>(this, "Notify", async (x) =>
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.NavigationStack.Last().DisplayAlert(_languageService.GetText("GroupManagementViewInfo"), _languageService.GetText("GroupManagementViewNoOfflineAction"), _languageService.GetText("GroupManagementViewClose"));
                }
            });

            if (!loadTreeManually)
            {
                var treeView = GetDeviceGroupTree();
                _content.Children.Add(treeView);
            }
        }

        /// <summary>
        /// Each call adds one more tree to _content, so calling it twice shows two trees.
        /// InitPopupLayout is repeated here but builds the popup only once.
        /// </summary>
        public void LoadTree(bool withCheckbox = false, bool checboxSingleSelect = true, int? selectedGroupId = null)
        {
            InitPopupLayout();

            this.ShowTreeWithCheckboxes = withCheckbox;
            this.CheckboxSingleSelect = checboxSingleSelect;
            this.selectedGroupId = selectedGroupId;
            var treeView = GetDeviceGroupTree();
            _content.Children.Add(treeView);
        }

        protected override View OnCreateUIStructure(ComponentContainer container)
        {
            // _deviceGroupID is read here, before any tree is built.
            _deviceGroupID = Container.DeviceGroupID;
            InitPopupLayout();
            _content = new OnBoardingStackLayout(Container) { BackgroundColor = Xamarin.Forms.Color.FromHex(container.BackgroundColor) };
            return _content;
        }

        protected override Task OnDataReloaded(GroupManagementResponse data)
        {
            // Finishes after a one-millisecond delay and does nothing with the response.
            return Task.Delay(1);
        }

        /// <summary>
        /// When nothing is registered yet, one OnBoardingComponentService is created, registered as
        /// IOnBoardingComponentService, initialised through the resolver and also registered as
        /// ISynchService; the base method then resolves the registered service. Registration has to
        /// come before the resolve on the next line.
        /// </summary>
        protected override IOnBoardingComponentService InitComponent()
        {
            if (Resolver.Resolve<IOnBoardingComponentService>() == null)
            {
                var componentService = new OnBoardingComponentService();
                Resolver.Resolve<SimpleContainer>().Register<IOnBoardingComponentService>(componentService);
                Resolver.Resolve<IOnBoardingComponentService>().InitComponent();
                Resolver.Resolve<SimpleContainer>().Register<ISynchService>(componentService);
            }
            return base.InitComponent();
        }

        /// <summary>
        /// Null before a tree is built or when the checked item is not an ExtendedDeviceGroup.
        /// </summary>
        public ExtendedDeviceGroup GetCheckedPayloadItem()
        {
            return viewModel?.GetCheckedPayloadItem() as ExtendedDeviceGroup;
        }

        /// <summary>
        /// Builds the popup once with four actions in this order: add child, add sibling, rename
        /// and delete, coloured from the container.
        /// </summary>
        private void InitPopupLayout()
        {
            if (_popupCrudView == null)
            {
                var contextList = new List<TwoLevelPopup.PopupContext>(4);
                contextList.Add(new TwoLevelPopup.PopupContext(AddChildAction, _languageService.GetText("GroupManagementViewAddChild"), _languageService.GetText("GroupManagementViewAddChild"), _languageService.GetText("LocationSelectionPageEnterLocationName"), _languageService.GetText("LocationSelectionPageEnterLocationName")));
                contextList.Add(new TwoLevelPopup.PopupContext(AddSiblingAction, _languageService.GetText("GroupManagementViewAddSibling"), _languageService.GetText("GroupManagementViewAddSibling"), _languageService.GetText("LocationSelectionPageEnterLocationName"), _languageService.GetText("LocationSelectionPageEnterLocationName")));
                contextList.Add(new TwoLevelPopup.PopupContext(RenameAction, _languageService.GetText("GroupManagementViewRename"), _languageService.GetText("GroupManagementViewRename"), _languageService.GetText("GroupManagementViewRenameLongText"), _languageService.GetText("LocationSelectionPageEnterLocationName")));
                contextList.Add(new TwoLevelPopup.PopupContext(DeleteAction, _languageService.GetText("GroupManagementViewDelete"), _languageService.GetText("GroupManagementViewDelete"), _languageService.GetText("GroupManagementViewConfirmDelete"), false));
                _popupCrudView = new TwoLevelPopup(contextList, Color.FromHex(Container.TextColor), Color.FromHex(Container.BackgroundColor));
            }
        }
        private SfTreeView GetDeviceGroupTree()
        {
            treeView = new SfTreeView();

            ComponentService.SwitchOnlineMode(true);
            // Task.Run moves the call off the calling thread's synchronization context, so
            // blocking on it here does not wait on a continuation that needs this thread; the
            // calling thread still waits until the groups arrive.
            var dg = Task.Run(() => ComponentService.SynchLocations(_deviceGroupID)).GetAwaiter().GetResult();
            // With no groups returned, a placeholder root is shown instead, e.g. user "tech1"
            // gives "Start-tech1" under _deviceGroupID.
            if (dg == null)
            {
                string defaultName = "Start-" + ApplicationDataObj.Credentials.UserName;
                dg = new ExtendedDeviceGroup() { Name = defaultName, ParentId = _deviceGroupID };
            }
            viewModel = new TreeItemViewModel(dg, ImageNodeInfo_CollectionChanged, (id2check) => id2check == selectedGroupId);
            // Checkboxes and the single-select rule apply only when requested.
            if (ShowTreeWithCheckboxes)
            {
                viewModel.CheckboxSingleSelect = CheckboxSingleSelect;
                treeView.CheckBoxMode = Syncfusion.TreeView.Engine.CheckBoxMode.Recursive;
            }

            // Rename hook: the new name is set at once and the save runs in the background, so it
            // returns 0 before the server answers. When saving faults, is cancelled or returns id
            // 0, the old name is restored on the main thread. Example: "Hall" renamed to "Lobby"
            // and saved with result 0 turns back into "Hall".
            viewModel.UpdateItem = (updateObj, renamedString) =>
            {
                ExtendedDeviceGroup updatedGroup = (ExtendedDeviceGroup)updateObj;
                string previousName = updatedGroup.Name;
                updatedGroup.Name = renamedString;
                ComponentService.SaveDeviceGroup(updatedGroup).ContinueWith(t =>
                {
                    // Exception and cancellation are checked before Result, since reading Result
                    // of a faulted or cancelled task throws.
                    if (t.Exception == null && !t.IsCanceled && t.Result != 0)
                    {
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Skip the undo when a later rename has already changed the name, so that
                        // newer name is not overwritten.
                        if (updatedGroup.Name != renamedString)
                        {
                            return;
                        }
                        updatedGroup.Name = previousName;
                        // Only the selected node's shown name is reset, and only when it still
                        // wraps this group.
                        var node = (treeView?.SelectedItem as TreeViewNode)?.Content as TreeItemManager;
                        if (node != null && ReferenceEquals(node.ObjectReference, updatedGroup) && node.ItemName != previousName)
                        {
                            node.ItemName = previousName;
                        }
                    });
                });
                return 0;
            };
            // Child nodes come from each item's SubGroups property as they are expanded; with Node
            // context the templates bind through "Content.".
            treeView.NodePopulationMode = TreeNodePopulationMode.OnDemand;
            treeView.ChildPropertyName = "SubGroups";
            treeView.ItemTemplateContextType = ItemTemplateContextType.Node;
            treeView.ItemsSource = viewModel.ImageNodeInfo;
            treeView.ExpandActionTarget = ExpandActionTarget.Node;
            // A long press opens the action popup for the held node.
            treeView.ItemHolding += GroupOptions_Clicked;

            // Collection and property notifications let adds, removes and ItemName changes show up
            // in the tree.
            treeView.NotificationSubscriptionMode = NotificationSubscriptionMode.CollectionChange | NotificationSubscriptionMode.PropertyChange;
            treeView.ItemTemplate = new DataTemplate(() => GetItemTemplate());
            return treeView;
        }
        /// <summary>
        /// Builds one row per node: a checkbox bound two-way to IsChecked when checkboxes are on,
        /// otherwise a label; both show ItemName.
        /// </summary>
        private Grid GetItemTemplate()
        {
            var grid = new Grid();
            if (ShowTreeWithCheckboxes)
            {
                var checkbox = new Syncfusion.XForms.Buttons.SfCheckBox { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center, TextColor = Xamarin.Forms.Color.FromHex(Container.TextColor) };
                checkbox.SetBinding(ToggleButton.TextProperty, "Content.ItemName");
                checkbox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Content.IsChecked", BindingMode.TwoWay));
                grid.Children.Add(checkbox, 0, 0);
            }
            else
            {
                var label = new Label { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center, TextColor = Xamarin.Forms.Color.FromHex(Container.TextColor) };
                label.SetBinding(Label.TextProperty, "Content.ItemName");
                grid.Children.Add(label, 0, 0);
            }

            return grid;
        }

        private void GroupOptions_Clicked(object sender, Syncfusion.XForms.TreeView.ItemHoldingEventArgs e)
        {
            // The node is selected first because every popup action reads treeView.SelectedItem.
            treeView.SelectedItem = e.Node;
            _popupCrudView.ShowActionPopup(e.Node.Content.ToString());
        }

        /// <summary>
        /// Changes only the node's name; no service call is made in this method.
        /// </summary>
        private bool RenameAction(string newName)
        {
            var treenode = (TreeItemManager)((TreeViewNode)treeView.SelectedItem).Content;
            treenode.ItemName = newName;
            return true;
        }

        /// <summary>
        /// Parent and ParentCollection are set before the Add, because the Add notification reads
        /// Parent to find the ParentId for the new group. The parent is expanded so the new child
        /// shows.
        /// </summary>
        private bool AddChildAction(string newName)
        {
            var action_node = ((TreeViewNode)treeView.SelectedItem);
            var parentNode = (TreeItemManager)action_node.Content;
            var newNode = new TreeItemManager(this.ImageNodeInfo_CollectionChanged) { ItemName = newName, ParentCollection = parentNode.SubGroups, Parent = parentNode };
            newNode.PropertyChanged += viewModel.Item_PropertyChanged;
            parentNode.SubGroups.Add(newNode);
            treeView.ExpandNode(action_node);
            return true;
        }

        /// <summary>
        /// The sibling shares the origin's collection and parent; for a top-level node with no
        /// parent the saved group falls under _deviceGroupID.
        /// </summary>
        private bool AddSiblingAction(string newName)
        {
            var originNode = (TreeItemManager)((TreeViewNode)treeView.SelectedItem).Content;
            ObservableCollection<TreeItemManager> coll = originNode.ParentCollection;
            var newNode = new TreeItemManager(this.ImageNodeInfo_CollectionChanged) { ItemName = newName, ParentCollection = coll, Parent = originNode.Parent };
            newNode.PropertyChanged += viewModel.Item_PropertyChanged;
            coll.Add(newNode);
            return true;
        }

        /// <summary>
        /// Only removes the node; the Remove notification deletes the group on the server and puts
        /// the node back if that fails.
        /// </summary>
        private bool DeleteAction(string actionString)
        {
            var oldNode = ((TreeItemManager)((TreeViewNode)treeView.SelectedItem).Content);
            oldNode.ParentCollection.Remove(oldNode);
            return true;
        }

        /// <summary>
        /// Set just before a failed delete re-inserts its node, so that re-insertion is not saved
        /// as a new group; the blocked Add falls to the last branch, which clears the flag.
        /// </summary>
        private volatile bool blockAddNoticiationSemaphore = false;
        /// <summary>
        /// Only the first old or new item of each notification is handled.
        /// </summary>
        private async void ImageNodeInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TreeItemManager oldNode;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                oldNode = (TreeItemManager)e.OldItems[0];
                bool status = await ComponentService.DeleteDeviceGroup((ExtendedDeviceGroup)oldNode.ObjectReference);
                if (!status)
                {
                    blockAddNoticiationSemaphore = true;
                    oldNode.ParentCollection.Add(oldNode);
                }
            }
            else if (!blockAddNoticiationSemaphore && (NotifyCollectionChangedAction)e.Action == NotifyCollectionChangedAction.Add)
            {
                oldNode = (TreeItemManager)e.NewItems[0];
                // New groups default to _deviceGroupID as parent; a parent node with no saved
                // group also falls back to it.
                long parentId = _deviceGroupID;
                var parent = oldNode.Parent;
                if (parent != null && parent.ObjectReference != null)
                {
                    parentId = ((ExtendedDeviceGroup)parent.ObjectReference).Id;
                }
                // Each new group is enabled and gets a fresh GUID.
                var new_dg = new ExtendedDeviceGroup() { Name = oldNode.ItemName, ParentId = parentId, Enabled = true, UUID = Guid.NewGuid().ToString() };
                var newId = await ComponentService.SaveDeviceGroup(new_dg);
                // An id of 0 means the save failed and the node keeps no group. Example: id 42
                // becomes the group's Id and the node's reference, so children added under it
                // later use 42 as ParentId.
                if (newId != 0)
                {
                    new_dg.Id = newId;
                    oldNode.ObjectReference = new_dg;
                }
            }
            else
            {
                blockAddNoticiationSemaphore = false;
            }

        }
    }
}
