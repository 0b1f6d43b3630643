/*
 * Copies plain text to the Android clipboard and shows a long toast to confirm it. The clipboard
 * manager and app are looked up through the XLabs resolver on first use and kept in fields. If
 * that lookup throws, the call returns without copying anything.
 */
using Android.Content;
using Android.Widget;
using NorsaLix.BaseKit.Services;
using XLabs.Droid.Forms;
using XLabs.Platform.Mvvm;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Droid.Services
{
    public class AndroidClipboardServiceImpl : IClipboardService
    {
        private ClipboardManager ClipboardManager;
        private IXFormsApp<XFormsApplicationDroid> app;

        public void CopyToClipboard(string title, string text)
        {
            if (ClipboardManager == null)
            {
                try
                {
                    app = Resolver.Resolve<IXFormsApp>() as IXFormsApp<XFormsApplicationDroid>;
                    ClipboardManager = (ClipboardManager)app.AppContext.GetSystemService(Context.ClipboardService);
                }
                catch
                {
                    // The field stays null after a failed lookup, so the next call tries the
                    // lookup again.
                    return;
                }
            }
            ClipData clip = ClipData.NewPlainText(title, text);
            ClipboardManager.PrimaryClip = clip;
            Toast.MakeText(app.AppContext, "Copied to clipboard.", ToastLength.Long).Show();
        } 
    }
}
