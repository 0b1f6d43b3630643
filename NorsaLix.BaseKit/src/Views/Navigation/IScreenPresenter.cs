/*
 * Shows a screen identified by UUID asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Navigation
{
    public interface IScreenPresenter
    {
        Task ShowScreen(string UUID);
    }
}
