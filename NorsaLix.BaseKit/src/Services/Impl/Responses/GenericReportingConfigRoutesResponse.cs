/*
 * Holds reporting routes; with no JsonProperty attribute, the Routes key is matched by name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NorsaLix.BaseKit.DTOs.MapOptions;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class GenericReportingConfigRoutesResponse : AbstractResponse
    {
        public List<GenericReportingRoute> Routes { get; set; }
    }
}
