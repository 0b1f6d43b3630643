/*
 * Declares an empty base class that the device-map and trips reporting configurations derive from.
 */
namespace NorsaLix.BaseKit.Reporting.Configurations
{
    public class BaseReportingConfiguration
    {
        public BaseReportingConfiguration()
        {
        }
    }
}
