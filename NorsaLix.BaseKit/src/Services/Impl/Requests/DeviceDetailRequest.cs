/*
 * Request body for saving a device's details; FromDeviceDetailResponse fills it from a
 * DeviceDetailResponse and turns plain group ids into id plus isDefault objects.
 */
using System;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Services.Impl.Responses;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
	public class DeviceDetailRequest : AbstractRequest
	{
		[JsonProperty("uuid")]
		public String UUID { get; set; }

		[JsonProperty("description")]
		public String Description { get; set; }

		[JsonProperty("enabled")]
		public Boolean IsEnabled { get; set; }

		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("image")]
		public String Image { get; set; }

		/// <summary>
		/// Defaults to 1 for instances built by hand; the factory overwrites it with the response's
		/// interval.
		/// </summary>
		[JsonProperty("interval")]
		public long Interval { get; set; } = 1;

		[JsonProperty("name")]
		public String Name { get; set; }

		[JsonProperty("feature_groups")]
		public Int64[] FeatureGroups { get; set; }

		[JsonProperty("tcus")]
		public Int64[] TCUs { get; set; }

		[JsonProperty("groups")]
		public DeviceGroup[] Groups { get; set; }

		/// <summary>
		/// Throws NullReferenceException if deviceDetails or its Groups is null. Example: Groups
		/// [4, 9] becomes [{id 4, isDefault false}, {id 9, isDefault false}], while the other
		/// members are assigned straight from the response.
		/// </summary>
		public static DeviceDetailRequest FromDeviceDetailResponse(DeviceDetailResponse deviceDetails)
		{
			DeviceGroup[] auxGroupArray = new DeviceGroup[deviceDetails.Groups.Length];
			for(var i = 0; i < auxGroupArray.Length; i++)
			{
				auxGroupArray[i] = new DeviceGroup()
				{
					Id = deviceDetails.Groups[i],
					IsDefault = false   //по дефолт сите групи што постојат за деникот се "false"
				};
			}

			return new DeviceDetailRequest()
			{
				UUID = deviceDetails.UUID,
				Description = deviceDetails.Description,
				IsEnabled = deviceDetails.IsEnabled,
				Id = deviceDetails.Id,
				Image = deviceDetails.Image,
				Name = deviceDetails.Name,
				Interval = deviceDetails.Interval,
				FeatureGroups = deviceDetails.FeatureGroups,
				TCUs = deviceDetails.TCUs,
				Groups = auxGroupArray
			};
		}


		public class DeviceGroup
		{
			[JsonProperty("id")]
			public long Id { get; set; }

			[JsonProperty("isDefault")]
			public Boolean IsDefault { get; set; }
		}
	}
}
