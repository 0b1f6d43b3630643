namespace NorsaLix.BaseKit.Services.Impl
{
    /// <summary>
    /// Offline is value 0, so an unset mode uses only local data and never contacts the backend.
    /// </summary>
    public enum DataTransferMode
    {
        /// <summary>
        /// Use only locally stored data with no backend communication.
        /// </summary>
        Offline,
        /// <summary>
        /// Use only data from the backend, no local caching.
        /// </summary>
        Online,
        /// <summary>
        /// Use locally cached data if available, request backend data if no or outdated local data present.
        /// </summary>
        Hybrid,
    }
}
