/*
 * Shows one KPI number as a single stacked column. The column has a base segment up to an optional
 * threshold, a segment in a second color for the part above it, and filler points in the element
 * color up to Max and, when Min is negative, down to Min. The layout starts empty, and the whole
 * chart is rebuilt on each size change. Data reloads parse the number, store it in Value and
 * refill the two observable collections that the first two series are bound to, so the drawn
 * column follows without a rebuild. A later rebuild reads the stored Value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using Xamarin.Forms;
using Syncfusion.SfGauge.XForms;
using Syncfusion.SfChart.XForms;

namespace NorsaLix.BaseKit.Views
{
    public class LinearGaugeView : AbstractDataView<LinearGaugeContainer, KpiResponse, ClientDataGenericResponse>
    {
        #region Data
        private double Value { get; set; }
        /// <summary>
        /// Bound as ItemsSource of the base and high series, and cleared and refilled in place
        /// rather than replaced, so every chart that BuildContentChart creates picks up the current
        /// points.
        /// </summary>
        private ObservableCollection<ChartDataPoint> BaseChartData = new ObservableCollection<ChartDataPoint>();
        private ObservableCollection<ChartDataPoint> HighChartData = new ObservableCollection<ChartDataPoint>();

        #endregion

        #region UI        

        private StackLayout MainLayout { get; set; }
        private SfLinearGauge BarGauge { get; set; }
        private BarPointer BaseRangePointer { get; set; }
        private Label GaugeValueLbl { get; set; }        

        #endregion

        #region Construction

        public LinearGaugeView(LinearGaugeContainer container) : base(container)
        {
        }

        #endregion

        #region Construction for UI

        protected override View OnCreateUIStructure(LinearGaugeContainer container)
        {
            MainLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, Padding = 10 };
            // Every size change discards and rebuilds the title, chart and value label, so nothing
            // appears until the view is first sized.
            SizeChanged += (sender, e) =>
            {
                BuildContentChart();
            };

            return MainLayout;
        }

        private void BuildContentChart()
        {
            MainLayout.Children.Clear();
            var titleLabel = new Label()
            {
                Text = Container.Text,
                TextColor = Color.FromHex(Container.TextColor),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            MainLayout.Children.Add(titleLabel);

            var Chart = new SfChart { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            Chart.BackgroundColor = Color.FromHex(Container.BackgroundColor);


            // The axis gets five major steps across the range; for example, Min -20 and Max 80
            // give an interval of 20.
            double interval = Math.Abs(Container.Max - Container.Min);

            Chart.SecondaryAxis = new NumericalAxis()
            {
                Minimum = Container.Min,
                Maximum = Container.Max,
                ShowMajorGridLines = false,
                ShowMinorGridLines = false,
                Interval = interval / 5,
                MinorTicksPerInterval = 1,
                IsVisible = Container.Scale,
                LabelStyle = new ChartAxisLabelStyle()
                {
                    TextColor = Color.FromHex(Container.TextColor)
                },
                MajorTickStyle = new ChartAxisTickStyle()
                {
                    StrokeColor = Color.FromHex(Container.TextColor)
                },
                MinorTickStyle = new ChartAxisTickStyle()
                {
                    StrokeColor = Color.FromHex(Container.TextColor)
                },
                AxisLineStyle = new ChartLineStyle()
                {
                    StrokeColor = Color.FromHex(Container.TextColor)
                }
            };
            Chart.PrimaryAxis = new CategoryAxis()
            {
                IsVisible = false,
                ShowMajorGridLines = false
            };


            ChartSeries firstSeries = new StackingColumnSeries()
            {
                ItemsSource = BaseChartData,                
                Color = Color.FromHex(Container.BaseColor)
            };

            ChartSeries secondSeries = new StackingColumnSeries()
            {
                ItemsSource = HighChartData,               
                Color = Color.FromHex(Container.HighColor)
            };

            // All points share one category, so this Max point stacks on top of the base and high
            // segments; with the axis capped at Max, its visible part fills the rest of the
            // column.
            ChartSeries lastSeries = new StackingColumnSeries()
            {
                ItemsSource = new ObservableCollection<ChartDataPoint>()
                {
                    CreateChartDataPoint(Container.Max)
                },                
                Color = Color.FromHex(Container.ElementColor)
            };

            Chart.Series.Add(firstSeries);
            Chart.Series.Add(secondSeries);
            Chart.Series.Add(lastSeries);

            // With a negative Min, this extra point in the element color extends the column below
            // zero toward Min.
            if (Container.Min < 0)
            {
               ChartSeries maxNegativeSeries = new StackingColumnSeries()
                {
                    ItemsSource = new ObservableCollection<ChartDataPoint>()
                    {
                        CreateChartDataPoint(Container.Min)
                    },
                    Color = Color.FromHex(Container.ElementColor)
                };
                Chart.Series.Add(maxNegativeSeries);
            }

            MainLayout.Children.Add(Chart);
            GaugeValueLbl = new Label()
            {
                Text = Math.Round(Value,2).ToString(),
                TextColor = Color.FromHex(Container.TextColor),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            MainLayout.Children.Add(GaugeValueLbl);
        }

        #endregion

        #region Data Control

        protected override void OnDataErrorAsync(string message)
        {
        }

        protected override async Task OnDataReloaded(KpiResponse data)
        {
            // Task.Yield makes the method return to its caller before the parsing and refresh run.
            await Task.Yield();
            // Parsing uses the invariant culture and allows thousands separators, so "1,234.5"
            // reads as 1234.5; text that fails to parse leaves Value and the chart unchanged.
            if (Double.TryParse(data.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
            {
                // Bounded through Clamp with the container's Min and Max before it is shown or
                // split into segments.
                Value = value.Clamp(Container.Min, Container.Max);
                RefreshIndicator();
            }
        }
        protected override async Task OnClientDataReloaded(ClientDataGenericResponse data)
        {
        }
        #endregion

        #region Differents actions
        private void RefreshIndicator()
        {
            // GaugeValueLbl exists only after the first size change has built the chart; until
            // then that build takes its text from the stored Value.
            if (GaugeValueLbl != null)
                GaugeValueLbl.Text = Math.Round(Value, 2).ToString();
            if (Container.Threshold.HasValue)
            {
                BaseChartData.Clear();
                HighChartData.Clear();
                // Example with Min 0 and Threshold 60: a Value of 75 puts the Threshold-bounded
                // part in the base series and 15 (75 - 60) in the high series. A Value of 40 takes
                // the else branch, so the base series gets 40, bounded the same way, and the high
                // series gets 0.
                if (Value > Container.Threshold.Value)
                {
                    BaseChartData.Add(CreateChartDataPoint(Value.Clamp(Container.Min, Container.Threshold.Value)));
                    HighChartData.Add(CreateChartDataPoint(Value - Container.Threshold.Value));
                }
                else
                {
                    BaseChartData.Add(CreateChartDataPoint(Value.Clamp(Container.Min, Container.Threshold.Value)));
                    HighChartData.Add(CreateChartDataPoint(0));
                }
                
            }
            else
            {
                // Without a threshold, only the base series is refilled; HighChartData is not
                // touched here.
                BaseChartData.Clear();
                BaseChartData.Add(CreateChartDataPoint(Value));
            }
                
        }

        private ChartDataPoint CreateChartDataPoint(double _value)
        {
            // Every point uses the same fixed x label, which is what places all series in one
            // stacked column.
            return new ChartDataPoint("dummy", _value);
        }

        #endregion
    }
}
