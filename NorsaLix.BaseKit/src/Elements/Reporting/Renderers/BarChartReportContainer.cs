/*
 * Adds nothing to ChartReportContainer; the type alone selects a bar chart.
 */
namespace NorsaLix.BaseKit.Elements.Reporting.Renderers
{
    public class BarChartReportContainer : ChartReportContainer
    {
		public BarChartReportContainer()
        {
        }
    }
}
