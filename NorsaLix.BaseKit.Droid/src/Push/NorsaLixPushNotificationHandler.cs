/*
 * Push notification handler whose notification-building override has an empty body, so it adds
 * nothing to the builder it receives.
 */
using AndroidX.Core.App;
using Plugin.PushNotification;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.Droid.Push
{
    public class NorsaLixPushNotificationHandler : DefaultPushNotificationHandler
    {
        public override void OnBuildNotification(NotificationCompat.Builder notificationBuilder, IDictionary<string, object> parameters)
        {
        }
    }
}
