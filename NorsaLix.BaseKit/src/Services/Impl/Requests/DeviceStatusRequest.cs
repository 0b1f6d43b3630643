/*
 * Lists device uids in one body; the empty constructor leaves DeviceUids null until assigned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
	public class DeviceStatusRequest
	{
		public DeviceStatusRequest()
		{
		}

		[JsonProperty("deviceUids")]
		public List<String> DeviceUids { get; set; }
	}
}
