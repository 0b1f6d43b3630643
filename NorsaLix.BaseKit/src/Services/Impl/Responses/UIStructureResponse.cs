/*
 * Reads the UI layout tree under the "ui" key into UIBase.
 */
using NorsaLix.BaseKit.DTOs;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
	public class UIStructureResponse : AbstractResponse
	{
		[JsonProperty("ui")]
		public UIBase UIBase { get; set; }
	}
}
