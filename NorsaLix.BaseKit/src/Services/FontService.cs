/*
 * Static string-to-string lookup that Init sets and GetNative reads. GetNative returns null when
 * the key is null, when Init hasn't run, or when the key is absent.
 */
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Services
{
    public class FontService
    {
        static Dictionary<string, string> Mapping
        {
            get;
            set;
        }

        FontService()
        {
        }

        public static void Init(Dictionary<string, string> mapping)
        {
            // Replaces the whole mapping and keeps a reference to the caller's dictionary.
            Mapping = mapping;
        }

        public static string GetNative(string key)
        {
            if (key == null || Mapping == null)
            {
                return null;
            }
            string value;
            Mapping.TryGetValue(key, out value);
            return value;
        }
    }
}
