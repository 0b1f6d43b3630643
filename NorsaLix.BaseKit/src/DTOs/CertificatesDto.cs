/*
 * Wraps the certificate list found under the JSON "results" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    public class CertificatesDto
    {
        [JsonProperty("results")]
        public List<Certificate> Certificates { get; set; }
    }
}
