/*
 * Map data of POIs and routes; both lists start empty, so a reply missing either key still yields
 * an empty list, not null.
 */
using NorsaLix.BaseKit.DTOs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class MapResponse : AbstractResponse
	{
		[JsonProperty("pois")]
		public List<MapPOI> POIs { get; set; }

		[JsonProperty("routes")]
		public List<MapRoute> Routes { get; set; }

		public MapResponse()
		{
			this.POIs = new List<MapPOI>();
			this.Routes = new List<MapRoute>();
		}
	}
}
