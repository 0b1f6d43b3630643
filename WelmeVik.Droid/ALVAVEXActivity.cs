/*
 * Declares the app's launcher activity, locked to portrait, leaving all startup work to the
 * generic base activity typed with WelmeVik.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using NorsaLix.BaseKit.Droid;

namespace WelmeVik.Droid
{
    /// <summary>
    /// Listing screen size and orientation in ConfigurationChanges means Android does not recreate
    /// the activity when those change.
    /// </summary>
    [Activity(Label = "Connect it Boat", Theme = "@android:style/Theme.Material.Light",
        Icon = "@drawable/icon",
        MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize |
           ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class ALVAVEXActivity : NorsaLixBaseActivity<WelmeVik>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Passes the saved state bundle to the base class, which may be null on first launch.
            base.OnCreate(bundle);
        }
    }
}
