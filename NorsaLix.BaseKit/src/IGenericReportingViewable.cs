/*
 * Shared shape of reporting items: id, UUID, name and selection flag.
 */
namespace NorsaLix.BaseKit
{
    public interface IGenericReportingViewable
    {
        long Id { get; set; }
        string UUID { get; set; }
        string Name { get; set; }
        bool IsSelected { get; set; }
    }
}
