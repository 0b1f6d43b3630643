/*
 * An IWifiService in which only GrantAccess does any work: it asks for location permissions
 * through the activity context when coarse location is not granted. IsConnectedToWifi returns
 * false, Connect returns null without calling the callback, and Disconnect has an empty body.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class WifiServiceQ : IWifiService
    {

        public bool IsConnectedToWifi(string ssid, string password)
        {
            return false;
        }

        private Context _context;
        public WifiServiceQ(Context context)
        {
            _context = context;
           
        }

        public Task Connect(string ssid, string pwd, Action<bool, string> callback)
        {
            return null;

        }

        public void Disconnect()
        {
            
        }

        /// <summary>
        /// The permission request does not block; the user's answer arrives through the activity's
        /// permission callback, not here. The context must be an activity for the cast.
        /// </summary>
        public void GrantAccess()
        {
            if (_context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions((Android.App.Activity)_context, new string[]
                {
                    Manifest.Permission.AccessFineLocation,
                    Manifest.Permission.AccessCoarseLocation },
                    74565);
            }
        }
    }
}
