/*
 * Process-wide onboarding state held in static properties: the onboarding outcome, date and
 * failure message, UI colours and font, and the user's chosen device, name, data source, demo flag
 * and locations. All code shares one copy of each value, and it persists until overwritten.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using System;
using XLabs.Platform.Device;

namespace NorsaLix.BaseKit.DTOs
{
    public class OnboardingSharedData
    {
        #region Public Properties

        
        /// <summary>
        /// Being nullable, it lets readers tell that no date has been set from a real time.
        /// </summary>
        public static DateTime? OnboardingDate { get; set; }
        public static bool IsOnboardedSuccessfully { get; set; }
        public static string OnboardingFailedMessage { get; set; }
        public static Color StatusBarColor { get; set; }
        public static Color NavigationColor { get; set; }
        public static string FontFamily { get; set; }

        public static IDevice UserSelectedDevice { get; set; }
        public static string DeviceName { get; set; }
        public static int DataSourceReference { get; set; }
        public static bool IsDemoDevice { get; set; }
        public static Location UserSelectedLocation { get; set; }
        public static LocationNoAddress UserSelectedLocationNoAddress { get; set; }

        #endregion
    }
}
