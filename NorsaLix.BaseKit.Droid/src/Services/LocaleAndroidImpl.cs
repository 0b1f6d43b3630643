/*
 * Returns the device's default Java locale as a tag with hyphens, so en_US becomes en-US.
 */
using System;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class LocaleAndroidImpl : ILocale
    {
        public string GetCurrent()
        {
            var androidLocale = Java.Util.Locale.Default;
            var locale = androidLocale.ToString().Replace("_", "-");
            return locale;
        }
    }
}
