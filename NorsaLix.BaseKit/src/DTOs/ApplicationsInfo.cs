/*
 * Pairs a list of applications with start options; neither property carries a JsonProperty
 * attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class ApplicationsInfo
    {
        public List<LandaRialication> Applications { get; set; }

        public StartOptions StartOptions { get; set; }
    }
}
