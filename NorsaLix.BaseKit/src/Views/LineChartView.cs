/*
 * Adds a line series per call to the chart held by the ChartView base, and on each call also
 * attaches a zoom-and-pan behavior built from the container.
 */
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class LineChartView: ChartView
    {
        public LineChartView(TableContainer container, LandaRialication landaRia) : base(container, landaRia)
        {
        }

        protected override void AddSeriesToChart(string legend, List<ChartDataPoint> data, string columnColor)
        {
            // The zoom mode is cast through its integer value, so the container's enum must order
            // its members like Syncfusion's ZoomMode.
            Chart.ChartBehaviors.Add(new ChartZoomPanBehavior()
            {
                EnableZooming = Container.ZoomEnabled,
                ZoomMode = (Syncfusion.SfChart.XForms.ZoomMode)((int)Container.ZoomMode)
            });

            // For exactly "00000000" no Color is set, so the series takes the chart's default
            // palette; any other value goes to Color.FromHex.
            if (String.Compare(columnColor, "00000000") == 0)
                Chart.Series.Add(new LineSeries()
                {
                    Label = legend,
                    LegendIcon = ChartLegendIcon.SeriesType,
                    ItemsSource = data,
                    EnableAnimation = true
                });
            else
                Chart.Series.Add(new LineSeries()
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
