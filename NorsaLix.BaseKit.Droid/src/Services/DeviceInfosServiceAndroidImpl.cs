/*
 * Returns the device's Android ID from secure settings, read through the content resolver of the
 * current activity, which the CurrentActivity plugin supplies.
 */
using Android.Content;
using Android.Provider;
using Plugin.CurrentActivity;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class DeviceInfosServiceAndroidImpl : IDeviceInfosService
    {
        public string GetUniqueDeviceId()
        {
            var activity = CrossCurrentActivity.Current.Activity;

            return Settings.Secure.GetString((activity as Context).ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
