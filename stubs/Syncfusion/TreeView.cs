// Stand-in for the Syncfusion SfTreeView (Syncfusion.XForms.TreeView) and its TreeViewNode (Syncfusion.TreeView.Engine), not served by any registry here: only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.Core;

namespace Syncfusion.TreeView.Engine
{
    internal class HierarchyPropertyDescriptors { }

    public class TreeViewNode : INotifyPropertyChanged
    {
        private bool? _isChecked = false;
        private bool _isExpanded;

        public TreeViewNode()
        {
            ChildNodes.CollectionChanged += (s, e) =>
            {
                foreach (TreeViewNode child in e.NewItems ?? new List<TreeViewNode>())
                {
                    child.ParentNode = this;
                }
            };
        }

        public object Content { get; set; }
        public ObservableCollection<TreeViewNode> ChildNodes { get; } = new ObservableCollection<TreeViewNode>();
        public TreeViewNode ParentNode { get; internal set; }
        internal int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        internal bool HasChildNodes => ChildNodes.Count > 0;
        public bool? IsChecked { get => _isChecked; set { _isChecked = value; RaisedOnPropertyChanged(nameof(IsChecked)); } }
        public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; RaisedOnPropertyChanged(nameof(IsExpanded)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisedOnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Syncfusion.XForms.TreeView
{
    public enum ItemTemplateContextType { Item, Node }
    public enum ExpandActionTarget { Expander, Node }
    public enum ScrollToPosition { MakeVisible }

    public class NodeCheckedEventArgs : EventArgs
    {
        public TreeViewNode Node { get; set; }
    }

    public class NodeExpandedCollapsedEventArgs : EventArgs
    {
        public TreeViewNode Node { get; set; }
    }

    public class ItemHoldingEventArgs : EventArgs
    {
        public TreeViewNode Node { get; set; }
    }

    public class SfTreeView : ContentView
    {
        private readonly StackLayout _stack = new StackLayout { Spacing = 0 };
        private readonly Dictionary<TreeViewNode, CheckBox> _boxes = new Dictionary<TreeViewNode, CheckBox>();
        private readonly Dictionary<Element, TreeViewNode> _rows = new Dictionary<Element, TreeViewNode>();
        private readonly HashSet<TreeViewNode> _watched = new HashSet<TreeViewNode>();
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;

        public SfTreeView()
        {
            Content = new ScrollView { Content = _stack };
            Nodes.CollectionChanged += (s, e) => RefreshView();
        }

        public ObservableCollection<TreeViewNode> Nodes { get; } = new ObservableCollection<TreeViewNode>();
        public DataTemplate ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; RefreshView(); } }
        public ItemTemplateContextType ItemTemplateContextType { get; set; }
        public ExpandActionTarget ExpandActionTarget { get; set; }
        public TreeNodePopulationMode NodePopulationMode { get; set; }
        public NotificationSubscriptionMode NotificationSubscriptionMode { get; set; }
        public CheckBoxMode CheckBoxMode { get; set; }
        public string ChildPropertyName { get; set; }
        public object SelectedItem { get; set; }
        public bool IsScrollBarVisible { get; set; }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= OnSourceChanged;
                }
                _itemsSource = value;
                if (value is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += OnSourceChanged;
                }
                OnSourceChanged(null, null);
            }
        }

        public event EventHandler<NodeCheckedEventArgs> NodeChecked;
        public event EventHandler<NodeExpandedCollapsedEventArgs> NodeExpanded;
        public event EventHandler<ItemHoldingEventArgs> ItemHolding;

        public ObservableCollection<TreeViewNode> GetCheckedNodes()
        {
            var result = new ObservableCollection<TreeViewNode>();
            void Collect(IEnumerable<TreeViewNode> nodes)
            {
                foreach (var node in nodes)
                {
                    if (node.IsChecked == true)
                    {
                        result.Add(node);
                    }
                    Collect(node.ChildNodes);
                }
            }
            Collect(Nodes);
            return result;
        }

        public void ExpandNode(TreeViewNode node)
        {
            node.IsExpanded = true;
            RefreshView();
        }

        public void CollapseAll()
        {
            void Collapse(IEnumerable<TreeViewNode> nodes)
            {
                foreach (var node in nodes)
                {
                    node.IsExpanded = false;
                    Collapse(node.ChildNodes);
                }
            }
            Collapse(Nodes);
            RefreshView();
        }

        public void BringIntoView(object item, bool disableAnimation = false, bool canExpand = false, ScrollToPosition position = ScrollToPosition.MakeVisible)
        {
            for (var parent = (item as TreeViewNode)?.ParentNode; canExpand && parent != null; parent = parent.ParentNode)
            {
                parent.IsExpanded = true;
            }
            RefreshView();
        }

        public void RefreshView()
        {
            _stack.Children.Clear();
            _boxes.Clear();
            _rows.Clear();
            foreach (var node in Nodes.ToList())
            {
                AddRow(node);
            }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == null)
            {
                Nodes.Clear();
                foreach (var item in _itemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    Nodes.Add(Make(item));
                }
                return;
            }
            Apply(Nodes, e);
        }

        private TreeViewNode Make(object item)
        {
            var node = new TreeViewNode { Content = item };
            var children = string.IsNullOrEmpty(ChildPropertyName) ? null : item?.GetType().GetProperty(ChildPropertyName)?.GetValue(item) as IEnumerable;
            foreach (var child in children?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                node.ChildNodes.Add(Make(child));
            }
            if (children is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged += (s, e) => Apply(node.ChildNodes, e);
            }
            return node;
        }

        /// <summary>
        /// With collection notifications on (checked when they come), a source collection's
        /// changes add and remove its nodes.
        /// </summary>
        private void Apply(ObservableCollection<TreeViewNode> nodes, NotifyCollectionChangedEventArgs e)
        {
            if (!NotificationSubscriptionMode.HasFlag(NotificationSubscriptionMode.CollectionChange))
            {
                return;
            }
            foreach (var old in e.OldItems?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                nodes.Remove(nodes.FirstOrDefault(node => node.Content == old));
            }
            foreach (var added in e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                nodes.Add(Make(added));
            }
            RefreshView();
        }

        private void AddRow(TreeViewNode node)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(node.Level * 20, 0, 0, 0) };
            row.Children.Add(new Label { Text = node.HasChildNodes ? (node.IsExpanded ? "▾" : "▸") : " ", VerticalOptions = LayoutOptions.Center });
            if (CheckBoxMode != CheckBoxMode.None)
            {
                var box = new CheckBox { IsChecked = node.IsChecked == true, VerticalOptions = LayoutOptions.Center };
                box.CheckedChanged += (s, e) => OnChecked(node, e.Value);
                _boxes[node] = box;
                row.Children.Add(box);
            }
            if (_watched.Add(node))
            {
                node.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TreeViewNode.IsChecked) && _boxes.TryGetValue(node, out var box))
                    {
                        box.IsChecked = node.IsChecked == true;
                    }
                };
            }
            var view = Items.Create(ItemTemplate, node, this, ItemTemplateContextType == ItemTemplateContextType.Node || _itemsSource == null ? node : node.Content); // unbound mode: the node
            view.HorizontalOptions = LayoutOptions.FillAndExpand;
            row.Children.Add(view);
            row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnTapped(node)) });
            _rows[row] = node;
            _stack.Children.Add(row);
            if (node.IsExpanded)
            {
                foreach (var child in node.ChildNodes.ToList())
                {
                    AddRow(child);
                }
            }
        }

        /// <summary>
        /// A long press on a row, or on a view inside it, raises ItemHolding for its node.
        /// </summary>
        public bool RaiseItemHolding(Element view)
        {
            for (; view != null && view != this; view = view.Parent)
            {
                if (_rows.TryGetValue(view, out var node))
                {
                    ItemHolding?.Invoke(this, new ItemHoldingEventArgs { Node = node });
                    return true;
                }
            }
            return false;
        }

        private void OnChecked(TreeViewNode node, bool value)
        {
            if (node.IsChecked == value)
            {
                return;
            }
            void Apply(TreeViewNode target)
            {
                target.IsChecked = value;
                if (CheckBoxMode == CheckBoxMode.Recursive)
                {
                    foreach (var child in target.ChildNodes)
                    {
                        Apply(child);
                    }
                }
            }
            Apply(node);
            NodeChecked?.Invoke(this, new NodeCheckedEventArgs { Node = node });
        }

        private void OnTapped(TreeViewNode node)
        {
            SelectedItem = node;
            if (!node.HasChildNodes)
            {
                return;
            }
            node.IsExpanded = !node.IsExpanded;
            if (node.IsExpanded)
            {
                NodeExpanded?.Invoke(this, new NodeExpandedCollapsedEventArgs { Node = node });
            }
            RefreshView();
        }
    }
}
