/*
 * Chart view that draws each data series as animated columns; it relies on ChartView for
 * everything else and overrides only how a series is added.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class BarChartView : ChartView
    {
        public BarChartView(TableContainer container, LandaRialication landaRia) : base(container, landaRia) { }

        protected override void AddSeriesToChart(string legend, List<ChartDataPoint> data, string columnColor)
        {
            // A colour of exactly "00000000" leaves Color unset, so the chart's default palette
            // applies; any other value is parsed with Color.FromHex.
            if (string.Compare(columnColor, "00000000") == 0)
            {
                Chart.Series.Add(new ColumnSeries
                {
                    Label = legend,
                    LegendIcon = ChartLegendIcon.SeriesType,
                    ItemsSource = data,
                    EnableAnimation = true
                });
            }
            else
            {
                Chart.Series.Add(new ColumnSeries
                {
                    Label = legend,
                    LegendIcon = ChartLegendIcon.SeriesType,
                    ItemsSource = data,
                    EnableAnimation = true,
                    Color = Color.FromHex(columnColor)
                });
            }
        }
    }
}
