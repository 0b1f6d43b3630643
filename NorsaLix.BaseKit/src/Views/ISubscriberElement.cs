namespace NorsaLix.BaseKit.Views
{
    public interface ISubscriberElement
    {
        /// <summary>
        /// Subscribe actions for generic subscriptions, can be overwritten
        /// </summary>
        void SubscribeActions();
        /// <summary>
        /// The action is passed as a plain string name.
        /// </summary>
        void NotifyListeners(string action);
    }
}
