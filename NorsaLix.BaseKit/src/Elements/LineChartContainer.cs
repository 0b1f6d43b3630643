/*
 * A line chart reuses every member of TableContainer unchanged and adds nothing.
 */
using Newtonsoft.Json;
namespace NorsaLix.BaseKit.Elements
{
    public class LineChartContainer : TableContainer
    {
    }
}
