/*
 * Shows an action sheet on a page; the answer arrives as a string.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

namespace NorsaLix.BaseKit.Notifications
{
    public interface IActionSheet
    {
        Task<string> UseActionSheet(Page p, string title, string cancel, params string[] buttons);
    }
}
