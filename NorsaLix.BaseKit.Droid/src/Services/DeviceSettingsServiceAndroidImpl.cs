/*
 * Carries the Android side of the device settings service: it toggles the keep-screen-on window
 * flag, reports camera and storage permission, and requests location, camera or combined runtime
 * permissions. Each request method first returns early where its checks allow. It then either asks
 * the system directly or, when Android reports that a rationale should be shown, first shows a
 * localized dialog whose OK button makes the same request. Each kind of request uses its own fixed
 * request code. The class itself handles no permission results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using NorsaLix.BaseKit.Language;
using NorsaLix.BaseKit.Services;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Droid.Services
{
    /// <summary>
    ///     Implementation of the <see cref="IDeviceSettingsService" /> for the Android platform.
    ///     Uses <see cref="AndroidX.Core.App.ActivityCompat" /> to request runtime permissions
    ///     starting with Android 6.0 (API 23).
    ///     Permission requests operate on the current activity (obtained via Plugin.CurrentActivity)
    ///     because <see cref="AndroidX.Core.App.ActivityCompat.RequestPermissions" /> requires an Activity.
    /// </summary>
    public class DeviceSettingsServiceAndroidImpl : IDeviceSettingsService
    {
        /// <summary>
        /// Both coarse and fine location are requested together, but the granted check in
        /// GetLocationPermission looks only at fine location.
        /// </summary>
        private readonly string[] PermissionsLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation
        };

        /// <summary>
        /// Single-entry array because RequestPermissions takes an array even for one permission.
        /// </summary>
        private readonly string[] PermissionsCamera =
        {
            Manifest.Permission.Camera
        };

        /// <summary>
        /// Used only by TransformPermissions; HasPermissionForStorage checks just the write
        /// permission.
        /// </summary>
        private readonly string[] PermissionsStorage =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        };

        private Activity _currentActivity;
        /// <summary>
        /// Request codes for the location, camera and combined requests, passed to
        /// RequestPermissions so a result can be matched to its request.
        /// </summary>
        private const int RequestLocationId = 0;
        private const int RequestCameraId = 1;
        private const int RequestMultiple = 2;

        private const int RequestStorageID = 3;

        /// <summary>
        /// The window whose keep-screen-on flag SetScreenSaverAllowed changes; it must be non-null
        /// before that call.
        /// </summary>
        private Window Window { get; set; }

        public DeviceSettingsServiceAndroidImpl(Activity currentActivity, Window window)
        {
            Window = window;
            _currentActivity = currentActivity;
        }

        /// <summary>
        /// Allowing the screen saver clears KeepScreenOn so the display can turn off as usual.
        /// Disallowing it sets the flag, so the screen stays on while this window is visible.
        /// </summary>
        public void SetScreenSaverAllowed(bool allowed)
        {
            if (allowed)
            {
                Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
        }

        public void RequestPermissionForUserLocation()
        {
            // Below API 23 (M) permissions cannot be requested at runtime, so only an
            // informational dialog is shown and no request is made.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                ShowLocationPermissionNeededDialog();
                return;
            }

            GetLocationPermission();
        }

        public void WriteToConsole(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Does nothing if fine location is already granted. Otherwise it requests coarse and fine
        /// together, going through a dialog first when Android says a rationale should be shown. If
        /// the user cancels that dialog, nothing more happens.
        /// </summary>
        private void GetLocationPermission()
        {
            // Checked against the application context, so the early exit needs no activity.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(
                    Android.App.Application.Context,
                    Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
            {
                return;
            }

            var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            // A true result here means the user has turned the permission down before, so the
            // dialog explains the request before it is repeated.
            if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity,
                    Android.Manifest.Permission.AccessFineLocation))
            {
                var languageService = Resolver.Resolve<ILocaService>();
                var alert = new AlertDialog.Builder(currentActivity);
                alert.SetTitle(Language.Language.Instance.GetText("LOCATION_PERMISSION_NEEDED"));
                alert.SetPositiveButton(Language.Language.Instance.GetText("OK"),
                    (senderAlert, args) =>
                    {
                        // The request runs only after the user taps OK; the Cancel handler is
                        // empty and leaves the permission unrequested.
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, PermissionsLocation,
                            RequestLocationId);
                    });

                alert.SetNegativeButton(Language.Language.Instance.GetText("CANCEL"),
                    (senderAlert, args) => { });

                // Dialogs must be shown on the UI thread, so Show is posted through RunOnUiThread.
                currentActivity.RunOnUiThread(() => { alert.Show(); });
            }
            else
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, PermissionsLocation,
                    RequestLocationId);
            }
        }

        /// <summary>
        /// Used only below API 23; the dialog has a title, a message and an OK button that only
        /// closes it.
        /// </summary>
        private void ShowLocationPermissionNeededDialog()
        {
            var app = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            var languageService = Resolver.Resolve<ILocaService>();
            var alert = new Android.App.AlertDialog.Builder(app);
            alert.SetTitle(Language.Language.Instance.GetText("LOCATION_PERMISSION_NEEDED"));
            alert.SetMessage(Language.Language.Instance.GetText("ERROR_LOCATION_PERMISSION"));
            alert.SetPositiveButton(Language.Language.Instance.GetText("OK"),
                (senderAlert, args) => { });

            app.RunOnUiThread(() => { alert.Show(); });
        }

        /// <summary>
        /// Follows the same flow as the location request, but below API 23 it returns silently
        /// instead of showing a dialog.
        /// </summary>
        public void RequestPermissionForCamera()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }

            // Exits early when camera access is already granted, so a repeated call does not
            // prompt again.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(
                    Android.App.Application.Context,
                    Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted)
            {
                return;
            }

            var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity,
                    Android.Manifest.Permission.Camera))
            {
                var languageService = Resolver.Resolve<ILocaService>();
                var alert = new AlertDialog.Builder(currentActivity);
                alert.SetTitle(Language.Language.Instance.GetText("CAMERA_PERMISSION_NEEDED"));
                alert.SetPositiveButton(Language.Language.Instance.GetText("OK"),
                    (senderAlert, args) =>
                    {
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, PermissionsCamera,
                            RequestCameraId);
                    });

                alert.SetNegativeButton(Language.Language.Instance.GetText("CANCEL"),
                    (senderAlert, args) => { });

                currentActivity.RunOnUiThread(() => { alert.Show(); });
            }
            else
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, PermissionsCamera,
                    RequestCameraId);
            }
        }

        /// <summary>
        /// Checks against the current activity from CrossCurrentActivity, while the request methods
        /// make their early checks with the application context.
        /// </summary>
        public bool HasPermissionForCamera()
        {
            return ContextCompat.CheckSelfPermission(
                       Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity,
                       Android.Manifest.Permission.Camera) ==
                   Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// Reports storage access by the write permission only; the read permission is not checked.
        /// </summary>
        public bool HasPermissionForStorage()
        {
            return ContextCompat.CheckSelfPermission(
                       Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity,
                       Manifest.Permission.WriteExternalStorage) ==
                   Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// Maps the cross-platform values to Android permission strings and asks for all of them in
        /// one request with code RequestMultiple. If any one of them calls for a rationale, the
        /// dialog is shown before the whole set is requested. Unlike the single-permission methods,
        /// this one does not filter out already granted permissions first.
        /// </summary>
        public void RequestPermissions(CrossPermission[] crossPermissions)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }

            // For example, Camera and Storage give three strings: Camera, ReadExternalStorage and
            // WriteExternalStorage. An empty input gives an empty array.
            var permissions = TransformPermissions(crossPermissions);
            var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

            if (ShouldShowRequestPermissionRationale(currentActivity, permissions))
            {
                var languageService = Resolver.Resolve<ILocaService>();
                var alert = new AlertDialog.Builder(currentActivity);
                alert.SetTitle(Language.Language.Instance.GetText("MULTIPLE_PERMISSIONS"));
                alert.SetPositiveButton(Language.Language.Instance.GetText("OK"),
                    (senderAlert, args) =>
                    {
                        AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, permissions,
                            RequestMultiple);
                    });

                alert.SetNegativeButton(Language.Language.Instance.GetText("CANCEL"),
                    (senderAlert, args) => { });

                currentActivity.RunOnUiThread(() => { alert.Show(); });
            }
            else
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(currentActivity, permissions, RequestMultiple);
            }
        }

        /// <summary>
        /// Returns true as soon as one permission needs a rationale; an empty array gives false.
        /// </summary>
        private bool ShouldShowRequestPermissionRationale(Activity activity, string[] permissions)
        {
            foreach (string permission in permissions)
            {
                if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps input order and does not remove duplicates, so Location given twice adds both
        /// location strings twice. Values other than Camera, Location and Storage add nothing, and
        /// a null array throws in the foreach.
        /// </summary>
        private string[] TransformPermissions(CrossPermission[] permissions)
        {
            List<string> resultPermission = new List<string>();

            foreach (CrossPermission permission in permissions)
            {
                if (permission == CrossPermission.Camera)
                {
                    resultPermission.AddRange(PermissionsCamera);
                }
                else if (permission == CrossPermission.Location)
                {
                    resultPermission.AddRange(PermissionsLocation);
                }
                else if (permission == CrossPermission.Storage)
                {
                    resultPermission.AddRange(PermissionsStorage);
                }
            }

            return resultPermission.ToArray();
        }
    }
}
