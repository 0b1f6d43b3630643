/*
 * Adds a list of device UUID strings to the base reporting configuration; the constructor leaves
 * it null.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Reporting.Configurations
{
    public class DeviceMapReportingConfiguration : BaseReportingConfiguration
    {
        public List<string> DeviceUUIDs { get; set; }
        public DeviceMapReportingConfiguration()
        {
            
        }
    }
}
