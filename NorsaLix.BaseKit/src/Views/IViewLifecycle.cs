namespace NorsaLix.BaseKit.Views
{
    /// <summary>
    /// Interface that should be implemented for reaction on view LifeCycles.
    /// </summary>
    public interface IViewLifecycle
    {
        /// <summary>
        /// Called when view is about to appear
        /// </summary>

        void OnAppearing();

        /// <summary>
        /// Called when view is about to disappear
        /// </summary>

        
        void OnDisappearing();
    }
}
