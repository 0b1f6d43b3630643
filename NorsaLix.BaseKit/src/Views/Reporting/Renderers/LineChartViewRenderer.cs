/*
 * Adds one line series per call to a Syncfusion chart, taking zoom settings from the report
 * container and an optional hex color for the series.
 */
using Syncfusion.SfChart.XForms;
using System.Collections.Generic;
using Xamarin.Forms;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;

namespace NorsaLix.BaseKit.Views.Reporting.Renderers
{

    public class LineChartViewRenderer : ChartViewRenderer
    {
        public LineChartViewRenderer(ChartReportContainer container, LandaRialication landaRia) : base(container, landaRia)
        {
        }

        protected override void AddSeriesToChart(string legend, List<ChartDataPoint> data, string columnColor)
        {
            // ZoomMode is a plain cast of the container's value onto the Syncfusion enum, so the
            // numbers must line up with its members.
            Chart.ChartBehaviors.Add(new ChartZoomPanBehavior {
                EnableZooming = Container.ZoomEnabled,
                ZoomMode = (ZoomMode)Container.ZoomMode
            });

            // Only the exact string 00000000 skips setting Color, which leaves the series on the
            // chart's default color. Any other value is parsed by Color.FromHex.
            if (string.Compare(columnColor, "00000000") == 0)
            {
                Chart.Series.Add(new LineSeries() {
                    Label = legend,
                    LegendIcon = ChartLegendIcon.Rectangle,
                    ItemsSource = data,
                    EnableAnimation = true,
                });
            }
            else
            {
                Chart.Series.Add(new LineSeries() {
                    Label = legend,
                    LegendIcon = ChartLegendIcon.Rectangle,
                    ItemsSource = data,
                    EnableAnimation = true,
                    Color = Color.FromHex(columnColor)
                });
            }
        }
    }
}
