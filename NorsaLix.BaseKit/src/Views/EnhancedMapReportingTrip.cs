/*
 * Declares a map type that adds nothing to EnhancedMapReportingBase and inherits all its
 * behaviour.
 */
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Construction runs the base constructor, which creates the empty POI dictionary and centres
    /// the map on the defaults.
    /// </summary>
    public class EnhancedMapReportingTrip : EnhancedMapReportingBase
    {
    }
}
