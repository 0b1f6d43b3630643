/*
 * Pairs a route with a selection flag; the route is fixed after construction, while the flag stays
 * writable.
 */
namespace NorsaLix.BaseKit
{
	using DTOs.MapOptions;

	public class SelectableMapRoute
	{
		public GenericReportingRoute Route { get; private set; }

		public bool IsSelected { get; set; }

		public SelectableMapRoute(GenericReportingRoute route, bool shouldBeSelected)
		{
			this.Route = route;
			this.IsSelected = shouldBeSelected;
		}
	}
}
