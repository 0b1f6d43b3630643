/*
 * Adds nothing to ChartReportContainer; the type alone selects a line chart.
 */
namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    public class LineChartReportContainer : ChartReportContainer
    {
		public LineChartReportContainer()
        {
        }
    }
}
