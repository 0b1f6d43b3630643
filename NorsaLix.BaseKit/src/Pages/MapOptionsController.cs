/*
 * Holds one map view and a list of reporting config views, which callers supply through Set and
 * Add in any order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorsaLix.BaseKit.DTOs.MapOptions;
using NorsaLix.BaseKit.Views;
using NorsaLix.BaseKit.Views.GenericReporting;

namespace NorsaLix.BaseKit.Pages
{
    public class MapOptionsController
    {
        /// <summary>
        /// Null until Set is called, and each later Set replaces the earlier map.
        /// </summary>
        public MapView Map { get; private set; }

        public List<GenericReportingConfigView> MapOptionsView { get; private set; }

        public MapOptionsController()
        {
            // Created here so that Add works before any Set. Entries are appended as given,
            // including duplicates and nulls.
            MapOptionsView = new List<GenericReportingConfigView>();
        }

        public void Set(MapView mapView)
        {
            Map = mapView;
        }

        public void Add(GenericReportingConfigView mapOptionsView)
        {
            MapOptionsView.Add(mapOptionsView);
        }

        public async Task OnEventsReloaded(List<MapEvent> events)
        {

        }


    }
}
