/*
 * Implements IViewNavigation with a ShowView that returns at once, without navigating or using its
 * container id.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Services;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class ViewNavigationService : IViewNavigation
    {
        private ContentPage _navigationPage = null;

        public async Task ShowView(string containerId)
        {
            return;
        }

    }
}
