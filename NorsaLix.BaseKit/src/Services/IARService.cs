/*
 * Controls an AR tracker: initialise, start, stop, load tracking data from a file path, and pause
 * on suspend.
 */
namespace NorsaLix.BaseKit.Services
{
    public interface IARService
    {
        bool IsInitialized { get; }
        bool IsTracking { get; }
        void InitTracker();
        void StartTracker();
        void StopTracker();
        bool LoadTrackerData(string trackingFilePath);
        bool PauseOnSuspend();
    }
}
