// Stand-in for Plugin.PushNotification, not served by any registry here: only the members this project calls. Nothing reaches a push service: registration answers with the token a host set (as the service does), and a host raises tokens and notifications through PushNotificationManager.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification
{
    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
    }

    public interface IPushNotification
    {
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;

        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;

        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();
    }

    public static class CrossPushNotification
    {
        public static IPushNotification Current { get; set; } = new PushNotificationManager();
    }

    public class PushNotificationManager : IPushNotification
    {
        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;

        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;

        public bool IsRegistered { get; private set; }

        /// <summary>
        /// The phone's token at the push service, handed out on registration.
        /// </summary>
        public string Token { get; set; }

        public void RegisterForPushNotifications()
        {
            IsRegistered = true;
            if (Token != null)
            {
                RaiseTokenRefresh(Token);
            }
        }

        public void UnregisterForPushNotifications()
        {
            IsRegistered = false;
        }

        public void RaiseTokenRefresh(string token)
        {
            OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token));
        }

        /// <summary>
        /// Delivered only while registered, as a push service would.
        /// </summary>
        public void RaiseNotificationReceived(IDictionary<string, object> data)
        {
            if (IsRegistered)
            {
                OnNotificationReceived?.Invoke(this, new PushNotificationDataEventArgs(data));
            }
        }
    }
}
