/*
 * Wi-Fi control: grant access, connect with a callback taking a bool and a string, disconnect, and
 * check a connection.
 */
using System;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Services
{
    public interface IWifiService
    {
        void GrantAccess();
        Task Connect(string ssid, string pwd, Action<bool, string> callback);
        void Disconnect();
        bool IsConnectedToWifi(string ssid, string passwd);
    }
}
