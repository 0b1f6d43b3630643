// Stand-in for Microsoft.AppCenter (core, Crashes, Analytics), not served by any registry here: only the members this project calls. It records in memory and sends nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string UserId { get; private set; }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }

        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public static class Crashes
    {
        /// <summary>
        /// Every tracked error, oldest first; lock the list to read it while the app runs.
        /// </summary>
        public static readonly List<(Exception Error, IDictionary<string, string> Properties, ErrorAttachmentLog[] Attachments)> Errors =
            new List<(Exception, IDictionary<string, string>, ErrorAttachmentLog[])>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            lock (Errors)
            {
                Errors.Add((exception, properties, attachments));
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Every tracked event, oldest first; lock the list to read it while the app runs.
        /// </summary>
        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events =
            new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
            {
                Events.Add((name, properties));
            }
        }
    }
}
