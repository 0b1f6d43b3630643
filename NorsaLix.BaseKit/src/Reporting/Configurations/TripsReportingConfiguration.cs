/*
 * Adds the selected trips and a datasource UUID to the base reporting configuration; the
 * constructor sets neither, so both start null.
 */
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs.Reporting;

namespace NorsaLix.BaseKit.Reporting.Configurations
{
    public class TripsReportingConfiguration : BaseReportingConfiguration
    {
        public List<TripSelectorDTO> SelectedTrips { get; set; }
        public string DatasourceUUID { get; set; }
        public TripsReportingConfiguration()
        {
        }
    }
}
