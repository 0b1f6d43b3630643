namespace NorsaLix.BaseKit.Elements
{
    /// <summary>
    /// UseDefaultHandling is a method, not a property, so its answer can change between calls.
    /// </summary>
    public interface IBackgroundColorAware
    {
        /// <summary>
        /// In specific cases the handling of the background color of a container
        /// is handled in the base class for pressing and depressing backgroundcolor changes.
        /// </summary>
        bool UseDefaultHandling();
    }
}
