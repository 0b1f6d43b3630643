/*
 * Shows the view for a container id asynchronously.
 */
using System.Threading.Tasks;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit.Services
{
    public interface IViewNavigation
    {
        Task ShowView(string containerId);
    }
}
