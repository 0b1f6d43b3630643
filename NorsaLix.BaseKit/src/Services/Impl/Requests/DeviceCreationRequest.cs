/*
 * Body for creating a device with its settings, group memberships and feature group ids; groups
 * are written as nested id and isDefault objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
	public class DeviceCreationRequest : AbstractRequest
	{
		/// <summary>
		/// The Id property is written under the JSON key "name".
		/// </summary>
		[JsonProperty("name")]
		public String Id { get; set; }

		[JsonProperty("enabled")]
		public Boolean Enabled { get; set; }

		[JsonProperty("tcu_onboard_id")]
		public String TcuOnboardID { get; set; }

		[JsonProperty("tcu_type_id")]
		public int TcuType { get; set; }

		/// <summary>
		/// Omitted from the JSON when null; other null members are still written.
		/// </summary>
		[JsonProperty("interval", NullValueHandling = NullValueHandling.Ignore)]
		public int? Interval { get; set; }

		[JsonProperty("groups")]
		public List<DeviceGroup> Groups { get; set; }

		[JsonProperty("feature_groups")]
		public long[] FeatureGroups { get; set; }

		public class DeviceGroup
		{
			[JsonProperty("id")]
			public long Id { get; set; }

			[JsonProperty("isDefault")]
			public Boolean IsDefault { get; set; }
		}
	}
}
