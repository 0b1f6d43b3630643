namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Reacts on application lifecycle events
    /// </summary>
    public interface IAppStateAware
    {
        /// <summary>
        /// Both callbacks return void, so no caller can await work they start.
        /// </summary>
        void OnSuspended();
        void OnResumed();
    }
}
