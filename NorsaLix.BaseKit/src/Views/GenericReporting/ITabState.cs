/*
 * Tab states with Enter and Leave hooks; device tabs add header button, search and data reload
 * handlers.
 */
namespace NorsaLix.BaseKit.Views.GenericReporting
{
    public interface DeviceTabState : TabState
    {
        void OnLeftHeadButtonClicked();

        void OnSearchTxtChanged();

        void OnRightHeadButtonClicked();

        System.Threading.Tasks.Task ReloadDataAsync();
    }

    public interface TabState
    {
        void Enter();

        void Leave();
    }
}
