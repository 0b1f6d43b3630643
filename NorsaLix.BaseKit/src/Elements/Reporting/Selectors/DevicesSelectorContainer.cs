using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Elements.Reporting.Selectors
{
	/// <summary>
	/// Custom device selector container.
	/// </summary>
	public class DevicesSelectorContainer : ViewContainer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DevicesSelectorContainer"/> class.
		/// </summary>
		public DevicesSelectorContainer()
		{
		}

		/// <summary>
		/// (Optional) The IDs of the device groups from which to load the devices into the selector.
		/// </summary>
		[JsonProperty("device-group-ids")]
		public List<long> DeviceGroupIds { get; set; }

		/// <summary>
		/// (Optional) The amount of devices to load from the backend (The balance is not considered for this value)
		/// to populate the selectors shortlist.
		/// </summary>
		[JsonProperty("load-size")]
		public int? LoadSize { get; set; }

		/// <summary>
		/// Override of the default container size for this container.
		/// </summary>
		/// <value>The default size of the container.</value>
		public override Size DefaultSize
		{
			// Shares the selector default size with TripsSelectorContainer, so changing
			// DefaultSizes.SelectorContainer resizes both.
			get {
				return DefaultSizes.SelectorContainer;
			}
		}
    }
}
