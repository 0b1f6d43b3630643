/*
 * Shows notification popups near the top of the main page, centred horizontally. Auto-closing
 * popups are serialised through a one-slot semaphore, so they appear one after another. A caller
 * waits for the slot, then configures and shows the popup. The timer started by the Opened handler
 * closes the popup and frees the slot.
 */
using Syncfusion.XForms.PopupLayout;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views.Utils
{
    public class PopupService
    {
        private static double Y_POSITION = 30;

        private SemaphoreSlim semaphore;

        public PopupService()
        {
            this.semaphore = new SemaphoreSlim(1);
        }

        public async Task ShowNotificationPopup(SfPopupLayout popup, bool autoClose = true, int duration = 3000)
        {

            if (autoClose)
            {
                // This waits until the previous auto-closing popup has been closed. Popups shown
                // with autoClose false skip both this wait and the later release.
                await semaphore.WaitAsync();
            }

            double popupWidth = Application.Current.MainPage.Width * 0.8;
            popup.PopupView.WidthRequest = popupWidth;

            popup.PopupView.AnimationMode = AnimationMode.SlideOnTopAlongWithFade;
            popup.PopupView.AnimationDuration = 200;
            popup.StaysOpen = false;
            popup.PopupView.AutoSizeMode = AutoSizeMode.Height;

            if (autoClose)
            {
                popup.Opened += (sender, e) => Notification_Opened(sender, e, duration);
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The left offset centres the popup: on a 400-wide page, a 320-wide popup starts
                // at x = 40, 30 units from the top.
                popup.Show((Application.Current.MainPage.Width / 2) - (popup.PopupView.WidthRequest / 2), Y_POSITION);
            });
        }

        private void Notification_Opened(object sender, System.EventArgs e, int closeDelay)
        {
            SfPopupLayout popup = sender as SfPopupLayout;

            if (popup != null)
            {
                // After closeDelay milliseconds (3000 by default), the popup is closed on the UI
                // thread and the slot passes to the next waiting caller.
                Task.Delay(closeDelay).ContinueWith((t) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        popup.IsOpen = false;
                        semaphore.Release();
                    });
                });
            }
        }
    }
}
