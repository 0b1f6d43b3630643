/*
 * Persists one alarm preference per uuid and id pair in Xamarin.Essentials Preferences, stored as
 * a JSON-serialized (timestamp, toggle) tuple under the key "{uuid}_{id}". Save, exists, get and
 * remove all build that same key. HasPreferenceToggleStatusChanged compares a fresh toggle value
 * with a loaded tuple.
 */
namespace NorsaLix.BaseKit.Utils.Helpers
{
    using System;
    using Newtonsoft.Json;
    using Xamarin.Essentials;

    public static class AlarmHelper
    {
        public static void SavePreferencesToLocalDevice(string uuid, DateTime timestamp, bool toggleStatus, String LandaRialicationId)
        {
            // Each uuid and id pair gets its own slot; saving again for the same pair overwrites
            // the earlier value.
            var localKey = $"{uuid}_{LandaRialicationId}";
            // Tuple element names are not kept at runtime, so Json.NET writes the fields as Item1
            // and Item2, and GetAlarmPreference reads them back in that order.
            var serializedTuple = JsonConvert.SerializeObject((timestamp, toggleStatus));

            Preferences.Set(localKey, serializedTuple);
        }

        public static bool DoesPreferenceExist(string uuid, string LandaRialicationId)
        {
            return Preferences.ContainsKey($"{uuid}_{LandaRialicationId}");
        }

        public static bool HasPreferenceToggleStatusChanged(bool toggleStatus, (DateTime timestamp, bool toggleStatus) preference)
        {
            return toggleStatus != preference.toggleStatus;
        }

        public static (DateTime timestamp, bool toggleStatus) GetAlarmPreference(string uuid, string LandaRialicationId)
        {
            // If the key is missing, the empty-string default is handed to the deserializer.
            return JsonConvert.DeserializeObject<(DateTime, bool)>(Preferences.Get($"{uuid}_{LandaRialicationId}", string.Empty));
        }

        public static void RemovePreference(string uuid, string landaRialicationId)
        {
            Preferences.Remove($"{uuid}_{landaRialicationId}");
        }
    }
}
