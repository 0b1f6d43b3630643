/*
 * Json.NET model of an onboarding record: id, version, name, serial number, integer status,
 * completion time, a MapPOI and integer reference values.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.DTOs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OnboardingCUDataResponse
    {
        #region Public Properties

        /// <summary>
        /// CompletedAt is a non-nullable DateTime, so a null completedAt value makes
        /// deserialization fail, and a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("completedAt")]
        public DateTime CompletedAt { get; set; }

        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The type is object, so Json.NET hands back a JToken or a primitive value instead of a
        /// typed one.
        /// </summary>
        [JsonProperty("onboardingsnippetm2m2m_devicegroupandcus")]
        public object Onboardingsnippetm2m2mDevicegroupandcus { get; set; }

        [JsonProperty("onboardingstatus")]
        public int Onboardingstatus { get; set; }

        [JsonProperty("poi")]
        public MapPOI MapPOI { get; set; }

        [JsonProperty("refDataValues")]
        public int[] RefDataValues { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        [JsonProperty("version")]
        public Int32 Version { get; set; }

        #endregion
    }
}
