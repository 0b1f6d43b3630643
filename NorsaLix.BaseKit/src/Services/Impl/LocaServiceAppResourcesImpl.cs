/*
 * Looks up localized strings in the app's resource set for the device's culture and returns the
 * key itself when no translation exists. The first Get call resolves the culture once, from the
 * platform ILocale service registered with DependencyService, or from "en" if none is registered.
 * If the full locale name is rejected, it retries with the name's first two characters. Every
 * later lookup reuses that culture.
 */
using System.Globalization;
using System.Resources;

using NorsaLix.BaseKit.Resources;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class LocaServiceAppResourcesImpl : ILocaService
    {
        private const string FallbackLocale = "en";

        private ResourceManager ResourceManager { get; set; }

        private CultureInfo CultureInfo { get; set; }

        private CultureInfo CultureInfoFallback { get; set; }

        private bool IsInitialized { get; set; }

        public LocaServiceAppResourcesImpl()
        {
        }

        private string GetLocale()
        {
            var currentLocalizer = DependencyService.Get<ILocale>();
            if (currentLocalizer == null)
            {
                return FallbackLocale;
            }

            var locale = currentLocalizer.GetCurrent();
            return locale;
        }

        private void Initialize()
        {
            var locale = GetLocale();

            try
            {
                CultureInfo = new CultureInfo(locale);
            }
            catch (CultureNotFoundException)
            {
                // When a name such as "de-XX" is not a known culture, the retry uses its first two
                // characters ("de"); if that also fails, CultureInfo stays unset.
                if (locale.Length > 1)
                {
                    try
                    {
                        locale = locale.Substring(0, 2);
                        CultureInfo = new CultureInfo(locale);
                    }
                    catch (CultureNotFoundException)
                    {
                        /* nop */
                    }
                }
            }

            CultureInfoFallback = new CultureInfo(FallbackLocale);
        }

        public string Get(string key)
        {
            // Initialization runs on the first lookup, so the platform locale service is queried
            // once per instance rather than per string.
            if (!IsInitialized)
            {
                Initialize();
                IsInitialized = true;
            }

            // If CultureInfo was never set, the null culture makes ResourceManager fall back to
            // the thread's current UI culture.
            var localizedText = AppResources.ResourceManager.GetString(key, CultureInfo);

            // A missing key yields the key text rather than null, so callers can always display
            // the result.
            return localizedText ?? key;
        }
    }
}
