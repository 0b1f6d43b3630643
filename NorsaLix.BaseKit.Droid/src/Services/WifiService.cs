/*
 * Connects to a WPA/WPA2 network by SSID and password through the WifiManager
 * network-configuration API, and checks whether the device is currently on that network. Connect
 * runs EnableWifiConnection on a worker thread and reports the result through its callback.
 * IsConnectedToWifi compares the matching configuration's id with the current one and retries the
 * connection with growing pauses. The WifiManager is held in a static field shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using AndroidX.Core.App;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class WifiService : IWifiService
    {
        /// <summary>
        /// Because this field is static, constructing another instance replaces the manager that
        /// every instance uses.
        /// </summary>
        static WifiManager _wifiManager;
        static Android.Net.ConnectivityManager con;
        private Context _context;
        public static List<string> WiFiNetworks { get; private set; }
        public WifiService(WifiManager wifiManager, Context context)
        {
            _context = context;
            _wifiManager = wifiManager;

        }

        /// <summary>
        /// Completes after the callback has run; the callback receives the result with a null
        /// message and runs on a thread-pool thread.
        /// </summary>
        public async Task Connect(string ssid, string pwd, Action<bool, string> callback)
        {
            await Task.Run(() =>
            {
                var IsPasswordChangeSuccess = EnableWifiConnection(ssid, pwd);
                callback(IsPasswordChangeSuccess, null);
            });
        }

        /// <summary>
        /// If coarse location is missing, this requests the wifi-state permissions and then checks
        /// again immediately. RequestPermissions does not wait for the user, so on first use this
        /// usually returns false. The context must be an activity for the cast to succeed.
        /// </summary>
        private bool CheckPermissions(string ssid)
        {
            if (_context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions((Android.App.Activity)_context, new string[]
                    {
                    Manifest.Permission.ChangeWifiState,
                    Manifest.Permission.AccessWifiState },
                    74565);
            }
            if (_context.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                return false;
            }

            return true;
        }

        private bool EnableWifiConnection(string ssid, string pwd)
        {
            if (!CheckPermissions(pwd))
            {
                return false;
            }

            int newNetworkId = -1;
            // Saved so the previous network can be re-enabled if joining the new one fails.
            var currentNetworkId = _wifiManager.ConnectionInfo.NetworkId;

            // filter networks that already exist.
            var existingNetwork = _wifiManager.ConfiguredNetworks?.Where(x => x.Ssid.CompareTo($"\"{ssid}\"") == 0 || x.Ssid.CompareTo(ssid) == 0)
                                                                 .FirstOrDefault();

            // Both the quoted and the bare SSID are accepted. If ConfiguredNetworks is null,
            // existingNetwork stays null and a new configuration is added.
            if (existingNetwork == null)
            {
                // Need to add the wifi config if it wasn't a pre-existing network
                WifiConfiguration wifiConfig = new WifiConfiguration();
                // The quotes around the SSID and key mark them as plain strings rather than hex
                // values.
                wifiConfig.Ssid = $"\"{ssid}\"";
                wifiConfig.StatusField = Android.Net.Wifi.WifiStatus.Enabled;
                // Allowing CCMP and TKIP with WPA-PSK over both RSN and WPA accepts WPA and WPA2
                // personal networks.
                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
                wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                wifiConfig.AllowedProtocols.Set((int)ProtocolType.Rsn);
                wifiConfig.AllowedProtocols.Set((int)ProtocolType.Wpa);
                wifiConfig.PreSharedKey = $"\"{pwd}\"";
                // AddNetwork returns -1 on failure; that case is handled below by looking the
                // network up by SSID.
                newNetworkId = _wifiManager.AddNetwork(wifiConfig);
                existingNetwork = wifiConfig;
            }
            else
            {
                // A stored bare SSID equal to the input returns true at once, without checking the
                // current connection. A quoted match goes on to reuse its network id.
                if (existingNetwork.Ssid == ssid)
                {
                    return true;
                }
                else
                {
                    newNetworkId = existingNetwork.NetworkId;
                }
            }
            // Just in case something goofy happened, see if we get a valid network to connect to now.
            if (newNetworkId == -1)
            {
                // The lookup compares the stored quoted SSID exactly; if nothing matches, the id
                // stays -1 and EnableNetwork is called with it.
                newNetworkId = this.getExistingNetworkId(existingNetwork.Ssid);

            }
            bool Connected = false;
            // If we have a valid network to connect to, lets do that now.
            if (existingNetwork != null)
            {
                // Disconnects first and makes sure wifi is on, so the network enabled next is the
                // one reconnected to.
                _wifiManager.Disconnect();
                _wifiManager.SetWifiEnabled(true);
                bool isEnableNetowrk = _wifiManager.EnableNetwork(newNetworkId, true);
                if (isEnableNetowrk)
                {

                    // Reconnect reports whether the request was accepted, not whether the device
                    // has finished joining.
                    Connected = _wifiManager.Reconnect();

                    if (!Connected)
                    {
                        // Retries once after a one-second pause. If that also fails, the previous
                        // network is re-enabled and reconnected, but false is still returned.
                        Thread.Sleep(1000);
                        Connected = _wifiManager.Reconnect();
                        if (!Connected)
                        {
                            _wifiManager.EnableNetwork(currentNetworkId, true);
                            _wifiManager.Reconnect();
                        }
                    }
                }
            }

            return Connected;
        }

        /// <summary>
        /// Compares the SSID exactly, without trying both quoted and bare forms; returns -1 when
        /// nothing matches or the list is null.
        /// </summary>
        private int getExistingNetworkId(string ssid)
        {
            WifiManager wm = _wifiManager;
            IList<WifiConfiguration> configuredNetworks = wm.ConfiguredNetworks;
            if (configuredNetworks != null)
            {
                foreach (WifiConfiguration wifiConfiguration in configuredNetworks)
                {
                    if (wifiConfiguration.Ssid.Equals(ssid))
                    {
                        return wifiConfiguration.NetworkId;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Requests location permissions only when coarse location is missing and does not wait for
        /// the answer; the context must be an activity.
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

        public bool IsConnectedToWifi(string ssid, string password)
        {
            return IsConnectedToWifi(ssid, password, 0);
        }

        /// <summary>
        /// Blocks the calling thread while it runs. Example: retryCount 0 connects and sleeps 0 ms,
        /// 1 sleeps 600 ms, 2 sleeps 1200 ms, and at 3 it returns false, giving at most three
        /// connection attempts and four checks.
        /// </summary>
        public bool IsConnectedToWifi(string ssid, string password, int retryCount)
        {
            var currentNetworkId = _wifiManager.ConnectionInfo.NetworkId;

            var existingNetwork = _wifiManager.ConfiguredNetworks?.Where(x => x.Ssid.CompareTo($"\"{ssid}\"") == 0 || x.Ssid.CompareTo(ssid) == 0)
                                                                 .FirstOrDefault();

            // Success requires the matching configuration to be the current connection; a matching
            // SSID alone is not enough.
            if (existingNetwork != null && existingNetwork.NetworkId == currentNetworkId)
            {
                return true;
            }

            if (retryCount < 3)
            {
                EnableWifiConnection(ssid, password);
                Thread.Sleep(600 * retryCount);
                return IsConnectedToWifi(ssid, password, retryCount += 1);
            }

            return false;
        }

        public void Disconnect()
        {
            _wifiManager.Disconnect();
        }
    }
}
