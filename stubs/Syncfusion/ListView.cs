// Stand-in for the Syncfusion SfListView (Syncfusion.ListView.XForms, Syncfusion.DataSource), not served by any registry here: only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Syncfusion.XForms.Core;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    public class GroupResult
    {
        public object Key { get; set; }
        public bool IsExpand { get; set; } = true;
        public List<object> Items { get; } = new List<object>();
    }

    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
        public List<object> DisplayItems { get; } = new List<object>();
    }
}

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, Multiple }
    public enum AutoFitMode { None, Height }
    public enum TouchGesture { Tap }
    public enum Orientation { Vertical, Horizontal }
    public enum LoadMoreOption { None, Manual }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; } = new List<object>();
        public IList<object> RemovedItems { get; } = new List<object>();
    }

    public class ItemHoldingEventArgs : EventArgs
    {
    }

    public class GroupExpandCollapseChangedEventArgs : EventArgs
    {
    }

    public class SwipeStartedEventArgs : EventArgs
    {
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).Refresh());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        private readonly StackLayout _stack = new StackLayout { Spacing = 0 };
        private readonly ScrollView _scroll = new ScrollView();

        public SfListView()
        {
            _scroll.Content = _stack;
            Content = _scroll;
            SelectedItems.CollectionChanged += (s, e) => Refresh();
            DataSource.GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public TouchGesture SelectionGesture { get; set; }
        public Color SelectionBackgroundColor { get; set; } = Color.FromRgb(228, 228, 228);
        public AutoFitMode AutoFitMode { get; set; }
        public double ItemSize { get; set; } = -1;
        public Thickness ItemSpacing { get; set; }
        public Orientation Orientation { get => _stack.Orientation == StackOrientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical; set { _stack.Orientation = value == Orientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical; _scroll.Orientation = value == Orientation.Horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical; } }
        public bool IsScrollingEnabled { get => _scroll.IsEnabled; set => _scroll.IsEnabled = value; }
        public bool IsBusy { get; set; }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public bool AllowGroupExpandCollapse { get; set; }
        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();
        public LoadMoreOption LoadMoreOption { get; set; }
        public ICommand LoadMoreCommand { get; set; }
        public bool AllowSwiping { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ItemHoldingEventArgs> ItemHolding;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;
        public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupExpanded;
        public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupCollapsed;

        public void ResetSwipe(bool animate = true) { }
        public void RefreshListViewItem(int startIndex = -1, int endIndex = -1, bool canReload = false) => Refresh();
        public void ForceUpdateItemSize(int index = -1) => Refresh();

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            SelectedItems.Clear();
            Refresh();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        private void Refresh()
        {
            _stack.Children.Clear();
            _stack.Spacing = ItemSpacing.Top + ItemSpacing.Bottom;
            DataSource.DisplayItems.Clear();
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var property = DataSource.GroupDescriptors.FirstOrDefault()?.PropertyName;
            if (property == null)
            {
                items.ForEach(AddItem);
            }
            else
            {
                foreach (var group in items.GroupBy(i => i?.GetType().GetProperty(property)?.GetValue(i)))
                {
                    var result = new Syncfusion.DataSource.GroupResult { Key = group.Key, IsExpand = !_collapsed.Contains(group.Key ?? "") };
                    result.Items.AddRange(group);
                    DataSource.DisplayItems.Add(result);
                    var header = Items.Create(GroupHeaderTemplate, result, this);
                    header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ToggleGroup(result)) });
                    _stack.Children.Add(header);
                    if (result.IsExpand || !AllowGroupExpandCollapse)
                    {
                        result.Items.ForEach(AddItem);
                    }
                }
            }
            if (LoadMoreOption != LoadMoreOption.None && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
            {
                _stack.Children.Add(new Button { Text = "Load More", Command = new Command(() => LoadMoreCommand.Execute(null)) });
            }
        }

        private readonly HashSet<object> _collapsed = new HashSet<object>();

        private void ToggleGroup(Syncfusion.DataSource.GroupResult group)
        {
            if (!AllowGroupExpandCollapse)
            {
                return;
            }
            var args = new GroupExpandCollapseChangedEventArgs();
            if (!_collapsed.Remove(group.Key ?? ""))
            {
                _collapsed.Add(group.Key ?? "");
                GroupCollapsed?.Invoke(this, args);
            }
            else
            {
                GroupExpanded?.Invoke(this, args);
            }
            Refresh();
        }

        private void AddItem(object item)
        {
            DataSource.DisplayItems.Add(item);
            var view = Items.Create(ItemTemplate, item, this);
            if (ItemSize > 0 && AutoFitMode == AutoFitMode.None)
            {
                view.HeightRequest = ItemSize;
            }
            view.Margin = new Thickness(ItemSpacing.Left, 0, ItemSpacing.Right, 0);
            if (SelectedItems.Contains(item))
            {
                view.BackgroundColor = SelectionBackgroundColor;
            }
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Select(item)) });
            _stack.Children.Add(view);
        }

        private void Select(object item)
        {
            var args = new ItemSelectionChangedEventArgs();
            if (SelectionMode == SelectionMode.None)
            {
                return;
            }
            if (SelectedItems.Contains(item))
            {
                if (SelectionMode == SelectionMode.Single)
                {
                    return;
                }
                args.RemovedItems.Add(item);
            }
            else
            {
                if (SelectionMode != SelectionMode.Multiple)
                {
                    foreach (var old in SelectedItems)
                    {
                        args.RemovedItems.Add(old);
                    }
                }
                args.AddedItems.Add(item);
            }
            foreach (var removed in args.RemovedItems)
            {
                SelectedItems.Remove(removed);
            }
            foreach (var added in args.AddedItems)
            {
                SelectedItems.Add(added);
            }
            SelectionChanged?.Invoke(this, args);
        }
    }
}
