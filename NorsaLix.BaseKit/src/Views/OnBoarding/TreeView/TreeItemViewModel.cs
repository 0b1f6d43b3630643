/*
 * Turns a device-group hierarchy into observable tree nodes for a tree view and tracks which nodes
 * are checked. TreeItemViewModel walks the root's children recursively, wrapping each group in a
 * TreeItemManager that keeps the group as ObjectReference, a link to its parent node and to the
 * collection holding it. Each node's PropertyChanged goes to Item_PropertyChanged, which keeps a
 * single checked item or a list of checked items and forwards name edits to UpdateItem. The
 * collection-changed callback given to the view model is handed to every node and wired to every
 * child collection, so additions and removals at any level reach one handler.
 */
using Syncfusion.XForms.TreeView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using NorsaLix.BaseKit.DTOs;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.OnBoarding.TreeView
{
    /// <summary>
    /// Tree node wrapping one payload object; raises PropertyChanged for the properties the tree
    /// view shows.
    /// </summary>
    public class TreeItemManager : INotifyPropertyChanged
    {
        string groupName;
        private bool isChecked;
        private ImageSource imageIcon;
        private ObservableCollection<TreeItemManager> subGroups;
        private object objectReference;
        private TreeItemManager parent;
        private Action<object, NotifyCollectionChangedEventArgs> subGroups_CollectionChanged;

        /// <summary>
        /// The callback is stored before SubGroups is assigned because the SubGroups setter only
        /// hooks a collection when a callback is present; with null, the node's child changes are
        /// not forwarded.
        /// </summary>
        public TreeItemManager(Action<object, NotifyCollectionChangedEventArgs> collectionChanged)
        {

            subGroups_CollectionChanged = collectionChanged;
            SubGroups = new ObservableCollection<TreeItemManager>();
        }

        /// <summary>
        /// For a convinient way to find the parents collection to add or remove a sub group
        /// </summary>
        private  ObservableCollection<TreeItemManager> parentCollection;
        public ObservableCollection<TreeItemManager> ParentCollection
        {
            get { return parentCollection; }
            set
            {
                parentCollection = value;
                RaisedOnPropertyChanged("ParentGroup");
            }

        }

        public TreeItemManager Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
                RaisedOnPropertyChanged("Parent");
            }
        }

        public Action<object, NotifyCollectionChangedEventArgs> CollectionChanged
        {
            get
            {
                return subGroups_CollectionChanged;
            }
            set
            {
                subGroups_CollectionChanged = value;
            }
        }
        public ObservableCollection<TreeItemManager> SubGroups
        {
            get
            {
                return subGroups;
            }
            set
            {
               
                subGroups = value;
                // The change notice for SubGroups is raised only together with the hook, so with
                // no callback the new collection is stored silently.
                if (CollectionChanged != null)
                {
                    // The lambda reads CollectionChanged when the event fires, so a later change
                    // to that property redirects this collection's events too. Each assignment
                    // hooks only the new collection; a replaced one keeps its own handler.
                    subGroups.CollectionChanged += (sender, args) => CollectionChanged(sender, args);
                    RaisedOnPropertyChanged("SubGroups");
                }
            }
        }
        public string ItemName
        {
            get { return groupName; }
            set
            {
                string oldGroupName = groupName;

                groupName = value;
                // No notice when the old name is null or the name is unchanged. The first
                // assignment, from null, is silent, so setting ItemName in an initializer never
                // reaches UpdateItem; renaming "A" to "B" does.
                if (oldGroupName != null && oldGroupName != value)
                    RaisedOnPropertyChanged("ItemName");
            }
        }
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                RaisedOnPropertyChanged("IsChecked");

            }
        }

        /// <summary>
        /// Raises no notice; this is the payload GetCheckedPayloadItem returns.
        /// </summary>
        public object ObjectReference
        {
            get
            {
                return objectReference;
            }
            set
            {
                objectReference = value;
            }
        }

        public ImageSource ImageIcon
        {
            get { return imageIcon; }

            set
            {
                imageIcon = value;
                RaisedOnPropertyChanged("ImageIcon");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is subscribed.
        /// </summary>
        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
            }
        }

        public override string ToString()
        {
            return ItemName;
        }

        /// <summary>
        /// The hash comes from ItemName, so nodes with equal names hash alike and a rename changes
        /// the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemName.GetHashCode();
        }
    }


    /// <summary>
    /// Builds and holds the node tree for the tree view's ItemsSource and keeps the check state of
    /// its nodes.
    /// </summary>
    public class TreeItemViewModel
    {
        #region Private Fileds
        /// <summary>
        /// a list of ItemManager to be used for tree view
        /// </summary>
        private ObservableCollection<TreeItemManager> imageNodeInfo;
        /// <summary>
        /// Callback handed to every node and wired to the top-level collection, so it receives
        /// collection changes from any level.
        /// </summary>
        private Action<object, NotifyCollectionChangedEventArgs> imageNodeInfo_CollectionChanged;
        /// <summary>
        /// Item tracked in single-select mode and read by GetCheckedPayloadItem; set during
        /// building and by Item_PropertyChanged.
        /// </summary>
        private TreeItemManager checkedItem;
        /// <summary>
        /// Created on the first IsChecked change handled by the list branch; stays null until then.
        /// </summary>
        private ObservableCollection<TreeItemManager> checkedItems;
        private bool checkboxSingleSelect;
        /// <summary>
        /// Called with each group's Id, cast to int, while building; true marks that node checked.
        /// </summary>
        private Func<int, bool> mustChecked;
        private Func<object, string, int> updateItem;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializing  the ViewModel with Url String
        /// </summary>
        /// <param name="url"></param>
        public TreeItemViewModel(string url)
        {
            throw new NotImplementedException("Calling the tree view with URL is sth to be done - just do it :)");
        }

        /// <summary>
        /// Initializing  the ViewModel with the device group data transfer object
        /// </summary>
        /// <param name="rootGroup"></param>
        public TreeItemViewModel(ExtendedDeviceGroup rootGroup, Action<object, NotifyCollectionChangedEventArgs> imageNodeInfo_CollectionChanged, Func<int, bool> mustChecked)
        {
            // Both fields are set before generation because
            // GenerateSourceFromExtendedDeviceGroupDTO passes the callback to each node and calls
            // mustChecked per group. Only rootGroup.Children become nodes; the root gets none, and
            // top-level nodes have a null Parent.
            this.imageNodeInfo_CollectionChanged = imageNodeInfo_CollectionChanged;
            this.mustChecked = mustChecked;
            this.imageNodeInfo = GenerateSourceFromExtendedDeviceGroupDTO(rootGroup.Children, null);
            imageNodeInfo.CollectionChanged += (sender, args) => this.imageNodeInfo_CollectionChanged(sender, args);
        }


        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the image node info. It defines the underlying file system for the 
        /// tree view's ItemsSource & ImageMemberPath
        /// </summary>
        public ObservableCollection<TreeItemManager> ImageNodeInfo
        {
            get { return imageNodeInfo; }
            set { this.imageNodeInfo = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if single selection is required. It defines if single selection of check box is required.
        /// 
        /// </summary>
        public bool CheckboxSingleSelect
        {
            get
            {
                return checkboxSingleSelect;
            }
            set
            {
                checkboxSingleSelect = value;
            }
        }

        /// <summary>
        /// Gets or sets the function to update the representing object.
        /// </summary>
        /// <value>
        /// The update item.
        /// </value>
        public Func<object, string, int> UpdateItem
        {
            get { return updateItem; }
            set { updateItem = value; }

        }

        #endregion
        /// <summary>
        /// Gets the checked payload item. in case of CheckboxSingleSelect is true
        /// </summary>
        /// <returns></returns>
        public object GetCheckedPayloadItem()
        {

            // Returns the payload of checkedItem, or null when none is tracked.
            if (checkedItem != null)
                return checkedItem.ObjectReference;
            else
                return null;
        }
        /// <summary>
        /// Gets the checked collection of items. in case multiple items are checked (use CheckboxSingleSelect = false)
        /// </summary>
        /// <returns></returns>
        public object GetCheckedItems()
        {
            // Returns null when no check change has gone through the list branch yet.
            return checkedItems;
        }

        /// <summary>
        /// Builds one level and recurses into each group's children with the new node as parent; a
        /// null list gives an empty collection. Each node is created and hooked, checked if
        /// required, added, and only then its children built, so nodes come out in pre-order.
        /// </summary>
        private ObservableCollection<TreeItemManager> GenerateSourceFromExtendedDeviceGroupDTO(List<ExtendedDeviceGroup> groups, TreeItemManager parent)
        {
            ObservableCollection<TreeItemManager> nodeInfo = new ObservableCollection<TreeItemManager>();
            if (groups == null)
            {
                groups = new List<ExtendedDeviceGroup>();

            }

            foreach (var item in groups)
            {
                var subGroup = new TreeItemManager(imageNodeInfo_CollectionChanged)
                {
                    ItemName = item.Name,
                    ObjectReference = item,
                    Parent = parent,
                    ParentCollection = nodeInfo
                };
                // Item_PropertyChanged is attached before IsChecked is set, so nodes checked up
                // front are recorded as well.
                subGroup.PropertyChanged += Item_PropertyChanged;
                // CheckboxSingleSelect is still false during construction, so setting IsChecked
                // runs the list branch and adds the node to checkedItems; checkedItem then ends on
                // the last checked node in pre-order. Example: groups 1 (child 2) and 3, with 2
                // and 3 required, give checkedItems [2, 3] and checkedItem 3.
                if (mustChecked((int)item.Id))
                {
                    subGroup.IsChecked = true;
                    checkedItem = subGroup;
                }

                nodeInfo.Add(subGroup);

                if (item.Children != null && item.Children.Count > 0)
                {
                    // Replaces the collection made in the node's constructor; the SubGroups setter
                    // hooks the new one to the callback.
                    subGroup.SubGroups = GenerateSourceFromExtendedDeviceGroupDTO(item.Children, subGroup);
                }
            }

            return nodeInfo;
        }


        /// <summary>
        /// Handles IsChecked and ItemName changes raised by every generated node.
        /// </summary>
        public void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                var item = ((TreeItemManager)sender);


                // In single-select mode, unchecking goes through the list branch. checkedItem
                // changes when another item is checked or the checked item is unchecked.
                if (item.IsChecked && CheckboxSingleSelect)
                {
                    // Unchecking the previous item re-enters this method through the list branch:
                    // checkedItem still equals it, so checkedItem becomes null and it is removed
                    // from checkedItems; then the next line tracks the new item. Example: A
                    // checked, then B checked leaves only B checked and tracked.
                    if (checkedItem != null && checkedItem != item)
                        checkedItem.IsChecked = false;
                    checkedItem = item;
                }
                else
                {
                    // Clears the single tracked item when that item is unchecked.
                    if (!item.IsChecked && checkedItem == item)
                        checkedItem = null;
                    if (checkedItems == null)
                        checkedItems = new ObservableCollection<TreeItemManager>();
                    if (item.IsChecked)
                        checkedItems.Add(item);
                    else
                        checkedItems.Remove(item);
                }
            }
            else if (e.PropertyName == "ItemName")
            {
                var item = ((TreeItemManager)sender);
                // Passes the payload and new name to UpdateItem, which therefore has to be set
                // before any node is renamed.
                UpdateItem(item.ObjectReference, item.ItemName);
            }
        }
    }
}
