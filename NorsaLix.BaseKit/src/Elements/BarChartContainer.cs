/*
 * A bar chart container that reuses every table container setting without change.
 */
namespace NorsaLix.BaseKit.Elements
{
    public class BarChartContainer : TableContainer
    {
    }
}
