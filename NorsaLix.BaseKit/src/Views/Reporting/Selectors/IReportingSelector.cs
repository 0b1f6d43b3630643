namespace NorsaLix.BaseKit.Views.Reporting.Selectors
{
    /// <summary>
    /// Marks a view that picks the devices a report is built for.
    /// </summary>
    public interface IReportingSelector
    {
    }
}
