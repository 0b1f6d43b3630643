/*
 * Adds a recursive tree of descendant devices and the parent device id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class ExtendedDeviceDetailResponse : DeviceDetailResponse
    {
        [JsonProperty("descendants")]
        public List<ExtendedDeviceDetailResponse> Descendants { get; set; }

        /// <summary>
        /// A JSON null parent_id is skipped, so Parent stays 0 instead of failing conversion to
        /// Int64.
        /// </summary>
        [JsonProperty("parent_id", NullValueHandling = NullValueHandling.Ignore)]
        public Int64 Parent { get; set; }
    }
}
