/*
 * Reads a device setup reply: JSON "meta" becomes Meta, and each "results" object becomes a
 * string-to-string dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl
{
	public class DeviceSetupDataResponse:AbstractResponse
	{
		[JsonProperty("meta")]
		public Meta Meta { get; set; }
		[JsonProperty("results")]
		public List<Dictionary<string,string>> Results { get; set; }
	}
}
