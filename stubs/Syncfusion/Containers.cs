// Stand-ins for the smaller Syncfusion containers (SfBorder, SfTabView, SfNavigationDrawer, SfPullToRefresh), not served by any registry here: only the members this project calls.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : Frame
    {
        public SfBorder()
        {
            Padding = 0;
            HasShadow = false;
        }
    }
}

namespace Syncfusion.XForms.TabView
{
    public enum TabHeaderPosition { Top, Bottom }
    public enum SelectionIndicatorPosition { Bottom, Top, Fill }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
    }

    public class SfTabItem
    {
        public View Content { get; set; }
        public View HeaderContent { get; set; }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfTabView)b).OnSelected((int)n));

        private readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        private readonly ContentView _body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly StackLayout _root = new StackLayout { Spacing = 0 };
        private TabItemCollection _items = new TabItemCollection();
        private TabHeaderPosition _headerPosition;

        public SfTabView()
        {
            _root.Children.Add(_headers);
            _root.Children.Add(_body);
            Content = _root;
        }

        public TabItemCollection Items
        {
            get => _items;
            set
            {
                _items = value ?? new TabItemCollection();
                _items.CollectionChanged += (s, e) => Build();
                Build();
            }
        }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public double TabWidth { get; set; }
        public int VisibleHeaderCount { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();
        public bool EnableSwiping { get; set; }
        public Color TabHeaderBackgroundColor { get => _headers.BackgroundColor; set => _headers.BackgroundColor = value; }

        public TabHeaderPosition TabHeaderPosition
        {
            get => _headerPosition;
            set
            {
                _headerPosition = value;
                _root.Children.Remove(_headers);
                _root.Children.Insert(value == TabHeaderPosition.Bottom ? 1 : 0, _headers);
            }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        private void Build()
        {
            _headers.Children.Clear();
            for (var i = 0; i < _items.Count; i++)
            {
                var index = i;
                var header = _items[i].HeaderContent ?? new Label { Text = (i + 1).ToString() };
                if (TabWidth > 0)
                {
                    header.WidthRequest = TabWidth;
                }
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = index) });
                _headers.Children.Add(header);
            }
            Show();
        }

        private void Show() => _body.Content = SelectedIndex >= 0 && SelectedIndex < _items.Count ? _items[SelectedIndex].Content : null;

        private void OnSelected(int index)
        {
            Show();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = index });
        }
    }
}

namespace Syncfusion.SfNavigationDrawer.XForms
{
    public enum Position { Left, Right }

    public class SfNavigationDrawer : Xamarin.Forms.ContentView
    {
        private readonly Grid _grid = new Grid();
        private readonly StackLayout _drawer = new StackLayout { IsVisible = false, BackgroundColor = Color.White, Spacing = 0 };
        private readonly Xamarin.Forms.ContentView _main = new Xamarin.Forms.ContentView();
        private readonly Xamarin.Forms.ContentView _header = new Xamarin.Forms.ContentView();
        private readonly Xamarin.Forms.ContentView _body = new Xamarin.Forms.ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly Xamarin.Forms.ContentView _footer = new Xamarin.Forms.ContentView();
        private Position _position;

        public SfNavigationDrawer()
        {
            _drawer.Children.Add(_header);
            _drawer.Children.Add(_body);
            _drawer.Children.Add(_footer);
            _grid.Children.Add(_main);
            _grid.Children.Add(_drawer);
            Content = _grid;
            DrawerWidth = 200;
        }

        public View ContentView { get => _main.Content; set => _main.Content = value; }
        public View DrawerHeaderView { get => _header.Content; set => _header.Content = value; }
        public View DrawerContentView { get => _body.Content; set => _body.Content = value; }
        public View DrawerFooterView { get => _footer.Content; set => _footer.Content = value; }
        public double DrawerWidth { get => _drawer.WidthRequest; set => _drawer.WidthRequest = value; }
        public double DrawerHeaderHeight { get => _header.HeightRequest; set => _header.HeightRequest = value; }
        public double DrawerFooterHeight { get => _footer.HeightRequest; set => _footer.HeightRequest = value; }
        public bool IsOpen { get => _drawer.IsVisible; set => _drawer.IsVisible = value; }

        public Position Position
        {
            get => _position;
            set
            {
                _position = value;
                _drawer.HorizontalOptions = value == Position.Right ? LayoutOptions.End : LayoutOptions.Start;
            }
        }

        public void ToggleDrawer() => IsOpen = !IsOpen;
    }
}

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class SfPullToRefresh : RefreshView
    {
        public View PullableContent { get => Content; set => Content = value; }
        public double PullingThreshold { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentThreshold { get; set; }
        public double RefreshContentWidth { get; set; }
        public Color ProgressStrokeColor { get => RefreshColor; set => RefreshColor = value; }
    }
}
