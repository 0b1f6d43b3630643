using System;

namespace NorsaLix.BaseKit.Notifications
{
    public class NotificationMessage<T>
    {
        public const string Identifier = "Notify";

        public string Title { get; set; }

        public T Data { get; set; }

    }

    public class InformationMessage : NotificationMessage<String>
    {
        
    }

    public class NoConnectionMessage : InformationMessage
    {
       
    }
}
