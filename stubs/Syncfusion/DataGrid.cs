// Stand-in for the Syncfusion SfDataGrid (Syncfusion.SfDataGrid.XForms, Syncfusion.Data), not served by any registry here: only the members this project calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Syncfusion.XForms.Core;

namespace Syncfusion.Data
{
    public enum LiveDataUpdateMode { Default, AllowDataShaping }

    public class CollectionViewAdv
    {
        internal Action Changed;

        public Predicate<object> Filter { get; set; }

        public void RefreshFilter() => Changed?.Invoke();
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Star, SizeToCells, LastColumnFill }
    public enum NavigationMode { Row, Cell }
    public enum SelectionMode { None, Single, Multiple }

    public class GridLoadedEventArgs : EventArgs
    {
    }

    public class GridTappedEventArgs : EventArgs
    {
        public object RowData { get; set; }
    }

    public class QueryRowHeightEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public double Height { get; set; }
        public bool Handled { get; set; }
    }

    public class DataGridStyle
    {
        public Color AlternatingRowColor { get; set; } = Color.Default;
        public virtual Color GetSelectionBackgroundColor() => Color.LightGray;
        public virtual Color GetRecordBackgroundColor() => Color.White;
        public virtual Color GetRecordForegroundColor() => Color.Black;
        public virtual Color GetHeaderBackgroundColor() => Color.White;
        public virtual Color GetHeaderForegroundColor() => Color.Black;
        public virtual Color GetBorderColor() => Color.LightGray;
        public virtual Color GetHeaderBorderColor() => Color.LightGray;
    }

    public class GridColumn
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public double Width { get; set; } = double.NaN;
        public FontAttributes FontAttribute { get; set; }
        public string HeaderFont { get; set; }
        public string RecordFont { get; set; }
        public double CellTextSize { get; set; }
        public double HeaderCellTextSize { get; set; }
        public bool AllowEditing { get; set; }
        public bool LoadUIView { get; set; }

        internal static Label Sized(Label label, double size)
        {
            if (size > 0)
            {
                label.FontSize = size;
            }
            return label;
        }

        internal virtual View CreateCell(object item)
        {
            var label = new Label { HorizontalTextAlignment = TextAlignment, FontAttributes = FontAttribute, FontFamily = RecordFont, BindingContext = item };
            label.SetBinding(Label.TextProperty, MappingName);
            return Sized(label, CellTextSize);
        }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridImageColumn : GridColumn
    {
        internal override View CreateCell(object item)
        {
            var image = new Image { BindingContext = item };
            image.SetBinding(Image.SourceProperty, MappingName);
            return image;
        }
    }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplateSelector CellTemplateSelector { get; set; }

        internal override View CreateCell(object item) => Items.Create(CellTemplateSelector ?? CellTemplate, item, null);
    }

    public static class SfDataGridHelpers
    {
        public static double GetRowHeight(SfDataGrid dataGrid, int rowIndex)
        {
            var row = dataGrid.RowViews.ElementAtOrDefault(rowIndex);
            return row == null || row.Children.Count == 0 ? dataGrid.RowHeight : row.Children.Max(c => c.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height);
        }
    }

    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null, propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o, n));

        private readonly StackLayout _rows = new StackLayout { Spacing = 1 };
        private bool _loaded;

        public SfDataGrid()
        {
            Content = new ScrollView { Content = _rows };
            View.Changed = Refresh;
            Columns.CollectionChanged += (s, e) => Refresh();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public Syncfusion.Data.CollectionViewAdv View { get; } = new Syncfusion.Data.CollectionViewAdv();
        public bool AutoGenerateColumns { get; set; } = true;
        public ColumnSizer ColumnSizer { get; set; }
        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();
        public double HeaderRowHeight { get; set; } = 40;
        public double RowHeight { get; set; } = 40;
        public bool AllowPullToRefresh { get; set; }
        public ICommand PullToRefreshCommand { get; set; }
        public bool AllowResizingColumn { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public NavigationMode NavigationMode { get; set; }
        public Syncfusion.Data.LiveDataUpdateMode LiveDataUpdateMode { get; set; }

        internal System.Collections.Generic.IList<Grid> RowViews => _rows.Children.Cast<Grid>().ToList();

        public event EventHandler<GridLoadedEventArgs> GridLoaded;
        public event EventHandler<GridTappedEventArgs> GridTapped;
        public event EventHandler<QueryRowHeightEventArgs> QueryRowHeight;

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
            Refresh();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        private void Refresh()
        {
            _rows.Children.Clear();
            var items = (ItemsSource as IEnumerable)?.Cast<object>().Where(i => View.Filter == null || View.Filter(i)).ToList();
            if (items == null)
            {
                return;
            }
            if (AutoGenerateColumns && Columns.Count == 0 && items.FirstOrDefault() is object first)
            {
                foreach (var property in first.GetType().GetProperties())
                {
                    Columns.Add(new GridTextColumn { MappingName = property.Name, HeaderText = property.Name });
                }
                return;
            }
            var header = NewRow(HeaderRowHeight, GridStyle.GetHeaderBackgroundColor());
            header.IsVisible = HeaderRowHeight > 0;
            for (var i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                header.Children.Add(GridColumn.Sized(new Label { Text = column.HeaderText ?? column.MappingName, TextColor = GridStyle.GetHeaderForegroundColor(), FontFamily = column.HeaderFont, FontAttributes = FontAttributes.Bold }, column.HeaderCellTextSize), i, 0);
            }
            _rows.Children.Add(header);
            for (var r = 0; r < items.Count; r++)
            {
                var item = items[r];
                var background = r % 2 == 1 && GridStyle.AlternatingRowColor != Color.Default ? GridStyle.AlternatingRowColor : GridStyle.GetRecordBackgroundColor();
                var row = NewRow(RowHeight, background);
                for (var i = 0; i < Columns.Count; i++)
                {
                    var cell = Columns[i].CreateCell(item);
                    if (cell is Label label)
                    {
                        label.TextColor = GridStyle.GetRecordForegroundColor();
                    }
                    row.Children.Add(cell, i, 0);
                }
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => GridTapped?.Invoke(this, new GridTappedEventArgs { RowData = item })) });
                _rows.Children.Add(row);
                var query = new QueryRowHeightEventArgs { RowIndex = r + 1, Height = RowHeight };
                QueryRowHeight?.Invoke(this, query);
                if (query.Handled)
                {
                    row.HeightRequest = query.Height;
                }
            }
            if (!_loaded)
            {
                _loaded = true;
                GridLoaded?.Invoke(this, new GridLoadedEventArgs());
            }
        }

        private Grid NewRow(double height, Color background)
        {
            var row = new Grid { HeightRequest = height, BackgroundColor = background, ColumnSpacing = 1 };
            foreach (var column in Columns)
            {
                var width = !double.IsNaN(column.Width) && column.ColumnSizer != ColumnSizer.Star && column.ColumnSizer != ColumnSizer.LastColumnFill ? new GridLength(column.Width) : GridLength.Star;
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            }
            return row;
        }
    }
}
