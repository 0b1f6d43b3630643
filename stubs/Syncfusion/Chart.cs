// Stand-in for the Syncfusion SfChart (Syncfusion.SfChart.XForms), not served by any registry here: only the members this project calls. It keeps series, axes and points and shows each visible series as a text line.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum DateTimeIntervalType { Auto, Seconds, Minutes, Hours, Days, Months, Years }
    public enum AxisElementPosition { Inside, Outside }
    public enum ChartLegendIcon { Rectangle, SeriesType }
    public enum DateTimeRangePadding { Auto, None, Round }
    public enum EdgeLabelsVisibilityMode { Default, Visible, Hide }
    public enum ZoomMode { X, Y, XY }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; set; }
        public double YValue { get; set; }
    }

    public class ChartLabelStyle
    {
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public Thickness Margin { get; set; }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle
    {
        public string LabelFormat { get; set; }
        public AxisElementPosition LabelsPosition { get; set; }
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; }
    }

    public class ChartAxisTickStyle : ChartLineStyle
    {
    }

    public class ChartAxisTitle : ChartLabelStyle
    {
        public string Text { get; set; }
    }

    public class ChartAxisLabelEventArgs : EventArgs
    {
        public string LabelContent { get; set; }
        public ChartAxisLabelStyle LabelStyle { get; set; }
    }

    public abstract class ChartAxis
    {
        public bool IsVisible { get; set; } = true;
        public bool ShowMajorGridLines { get; set; } = true;
        public bool ShowMinorGridLines { get; set; }
        public int MinorTicksPerInterval { get; set; }
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
        public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
        public ChartAxisTickStyle MajorTickStyle { get; set; } = new ChartAxisTickStyle();
        public ChartAxisTickStyle MinorTickStyle { get; set; } = new ChartAxisTickStyle();
        public ChartLineStyle AxisLineStyle { get; set; } = new ChartLineStyle();
        public EdgeLabelsVisibilityMode EdgeLabelsVisibilityMode { get; set; }

        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;

        internal string Format(object value)
        {
            var args = new ChartAxisLabelEventArgs { LabelContent = value is DateTime time ? time.ToString(LabelStyle.LabelFormat ?? "g") : Convert.ToString(value), LabelStyle = LabelStyle };
            LabelCreated?.Invoke(this, args);
            return value is DateTime again && args.LabelStyle?.LabelFormat != null ? again.ToString(args.LabelStyle.LabelFormat) : args.LabelContent;
        }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? Interval { get; set; }
    }

    public class DateTimeAxis : ChartAxis
    {
        public DateTime? Minimum { get; set; }
        public DateTime? Maximum { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeRangePadding RangePadding { get; set; }
    }

    public class ChartLegend
    {
        public ChartLabelStyle LabelStyle { get; set; } = new ChartLabelStyle();
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
        public bool IsIconVisible { get; set; }
        public bool ToggleSeriesVisibility { get; set; }
    }

    public abstract class ChartBehavior
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableZooming { get; set; } = true;
        public ZoomMode ZoomMode { get; set; } = ZoomMode.XY;
    }

    public abstract class ChartSeries
    {
        public object ItemsSource { get; set; }
        public string Label { get; set; }
        public Color Color { get; set; }
        public ChartLegendIcon LegendIcon { get; set; }
        public bool EnableAnimation { get; set; }
    }

    public class LineSeries : ChartSeries
    {
    }

    public class ColumnSeries : ChartSeries
    {
    }

    public class StackingColumnSeries : ChartSeries
    {
    }

    public class SfChart : ContentView
    {
        private readonly StackLayout _lines = new StackLayout();

        public SfChart()
        {
            Content = _lines;
            Series.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();
        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }

        private void Refresh()
        {
            _lines.Children.Clear();
            foreach (var series in Series)
            {
                var points = (series.ItemsSource as IEnumerable)?.OfType<ChartDataPoint>().ToList();
                var text = (series.Label ?? "") + ": " + string.Join(", ", points?.Select(p => "(" + (PrimaryAxis?.Format(p.XValue) ?? p.XValue) + "; " + p.YValue + ")") ?? Enumerable.Empty<string>());
                _lines.Children.Add(new Label { Text = text, TextColor = series.Color });
                if (series.ItemsSource is INotifyCollectionChanged changing)
                {
                    changing.CollectionChanged -= OnPointsChanged;
                    changing.CollectionChanged += OnPointsChanged;
                }
            }
        }

        private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();
    }
}
