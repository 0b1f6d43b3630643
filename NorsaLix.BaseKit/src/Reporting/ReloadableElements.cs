/*
 * Two contracts: reloading a live stream, and reacting to reporting configuration changes under a
 * renderer id.
 */
namespace NorsaLix.BaseKit.Reporting
{
    public interface ILiveDataAware
    {
        void ReloadStream();
    }

    public interface IReportingRenderer
    {
        void OnConfigChanged(Configurations.BaseReportingConfiguration config);

        string RendererId { get; }

    }

}
