/*
 * Holds a device configuration reply, reading the JSON "row_data" array as a list of strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl
{
	public class DeviceConfigurationResponse:AbstractResponse
	{
		[JsonProperty("row_data")]
		public List<string> Data { get; set; }
	}
}
