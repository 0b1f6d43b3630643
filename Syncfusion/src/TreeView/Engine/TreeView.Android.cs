/*
 * Declares engine types shared by the tree view on Android: auto-expand, check box, population and
 * refresh modes, notification subscription flags, and the ITreeCollectionView contract through
 * which nodes report property and collection changes and through which load-on-demand is
 * requested.
 */
using Syncfusion.TreeView.Engine;

namespace Syncfusion.TreeView.Engine
    {
        [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum AutoExpandMode
    {
        None,
        RootNodesExpanded,
        AllNodesExpanded
    }
        [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum CheckBoxMode
    {
    None,
    Individual,
    Recursive
    }
    /// <summary>
    /// Declares in this namespace an internal interface with the same GetMetaObject shape as
    /// System.Dynamic's; an unqualified IDynamicMetaObjectProvider written in this namespace binds
    /// to this type.
    /// </summary>
    internal interface IDynamicMetaObjectProvider
    {
        System.Dynamic.DynamicMetaObject GetMetaObject(System.Linq.Expressions.Expression parameter);
    }
    /// <summary>
    /// Both delegate signatures match Node_CollectionChanged and Node_PropertyChanged on
    /// ITreeCollectionView, so those methods can be attached directly as handlers.
    /// </summary>
    internal delegate void TreeViewNodeChildNodesCollectionChangedEventHandler(TreeViewNode treeViewNode, int count, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
    internal delegate void TreeViewNodePropertyChangedEventHandler(TreeViewNode treeViewNode, PropertyChangeNotificationSource notificationSource, System.ComponentModel.PropertyChangedEventArgs e);
        
[global::Android.Runtime.PreserveAttribute(AllMembers = true)]
[System.Flags]
    public enum NotificationSubscriptionMode
    {
    /// <summary>
    /// None is 1 rather than 0, so it is a bit of its own and combines like the others;
    /// CollectionChange | PropertyChange is 6.
    /// </summary>
    None = 1,
    CollectionChange = 2,
    PropertyChange = 4
    }

    internal interface ITreeCollectionView
    {
        Syncfusion.TreeView.Engine.AutoExpandMode AutoExpandMode { get; set; }

        void ExpandNode(Syncfusion.TreeView.Engine.TreeViewNode treeNode);

        Syncfusion.TreeView.Engine.TreeNodePopulationMode NodePopulationMode { get; set; }
    
        Syncfusion.TreeView.Engine.NotificationSubscriptionMode NotificationSubscriptionMode { get; set; }

        string ChildPropertyName { get; set; }

        Syncfusion.TreeView.Engine.HierarchyPropertyDescriptors HierarchyPropertyDescriptors { get; set; }

        object ItemsSource { get; set; }
        
        void Node_PropertyChanged(Syncfusion.TreeView.Engine.TreeViewNode node, Syncfusion.TreeView.Engine.PropertyChangeNotificationSource notificationSource, System.ComponentModel.PropertyChangedEventArgs e);
        
        void Node_CollectionChanged(Syncfusion.TreeView.Engine.TreeViewNode node, int count,System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        
        void ChildItemsSourceChanged(Syncfusion.TreeView.Engine.TreeViewNode node, int oldChildNodesCount, int newChildNodescount, System.ComponentModel.PropertyChangedEventArgs e);
        
        bool CanTriggerLoadOnDemand();
        
        /// <summary>
        /// The ref flag lets the implementation write back whether the node has child nodes; action
        /// is RequestStatus or PopulateNodes.
        /// </summary>
        void RequestLoadOnDemand(Syncfusion.TreeView.Engine.TreeViewNode treeViewNode, Syncfusion.Android.TreeView.Action action, ref bool hasChildNodes);
        
        void CanRaiseLoadOnDemandEvent(TreeViewNode treeViewNode);
    }

    internal enum PropertyChangeNotificationSource
    {
        Node,
        Content,
    }
        [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    public enum TreeNodePopulationMode
{
    Instant,
    OnDemand
}
    internal enum TreeViewRefreshMode
    {
        None,
        DeferRefresh,
        NodeRefresh
    }
}
