/*
 * Adds public fields to the reporting map: a flag for focusing on the user's position, an initial
 * radius, and the user's coordinates, held both as a MapPoint and as separate numbers.
 */
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.DTOs.Reporting;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorsaLix.BaseKit.Views
{
    public class EnhancedMapReporting : EnhancedMapReportingBase
    {
        public bool FocusUserPosition = false;
        public double InitialRadius = 0;
        public MapPoint userPosition;
        public double userLat;
        public double userLang;
    }
}
