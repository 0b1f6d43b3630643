// Stand-in for Plugin.Notifications, not served by any registry here: only the members this project calls. The default records each local notification in Sent; a host may set CrossNotifications.Current.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Notifications
{
    public class Notification
    {
        public string Message { get; set; }

        public bool Vibrate { get; set; }
    }

    public interface INotifications
    {
        Task Send(Notification notification);
    }

    public static class CrossNotifications
    {
        public static INotifications Current { get; set; } = new RecordedNotifications();
    }

    public class RecordedNotifications : INotifications
    {
        /// <summary>
        /// Lock the list to read it while the app runs.
        /// </summary>
        public List<Notification> Sent { get; } = new List<Notification>();

        public Task Send(Notification notification)
        {
            lock (Sent)
            {
                Sent.Add(notification);
            }
            return Task.CompletedTask;
        }
    }
}
