/*
 * Holds the onboarding types this container offers, read from JSON into enum values. The list
 * starts empty rather than null when the JSON has no such key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Elements
{
    public class AddDeviceContainer : ComponentContainer
    {
        public enum AvailableOnboardingType
        {
            SELECT,
            WIFI_GW,
            SIM_GW,
            MAIN,
            COMBINED_WIFI,
            COMBINED_SIM
        }

        public override Size DefaultSize => DefaultSizes.Container;

        [JsonProperty("available_device_types")]
        public List<AvailableOnboardingType> AvailableDeviceTypes = new List<AvailableOnboardingType>();
    }
}
