/*
 * Gives every view one shared static ApplicationData, created on first access and reloaded with
 * Load on each read of AppDataContext.
 */
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class BaseView : ContentView
    {
        private static ApplicationData _appData;
        protected ApplicationData AppDataContext
            {
            get
                {
                if (_appData == null)
                    _appData = new ApplicationData();
                _appData.Load();
                return _appData;
                }
            }
    }
}
