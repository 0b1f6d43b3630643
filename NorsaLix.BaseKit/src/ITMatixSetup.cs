namespace NorsaLix.BaseKit
{
    public interface ITMatixSetup
    {
        // platform specific functions
        void InitializePrimary();
        // platform specific functions
        void InitializeSecondary();
        /// <summary>
        /// Callers can only read State through this interface; they cannot set it.
        /// </summary>
        SetupState State { get; }
    }
}
