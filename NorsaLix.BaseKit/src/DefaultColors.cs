/*
 * Holds the app's color palette as mutable static hex strings grouped by screen. Ten base colors
 * (Prim, PrimVariant, the text-on-primary pair, background, surface, error and their ContextOn
 * counterparts) drive the rest. LoadConfigFile overrides the base colors from an embedded JSON
 * resource. ApplyScheme then copies them into the branded login, error label and device selection
 * colors, and ApplySchemeOnToggleButtons sets the toggle and activity indicator colors per
 * platform. Fields these methods do not assign keep their literal defaults.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;

namespace NorsaLix.BaseKit
{
    public static class DefaultColors
    {
        /// <summary>
        /// The base palette; LoadConfigFile overrides these four from JSON keys spelled exactly
        /// like the field names.
        /// </summary>
        public static string Prim = "#a6c953";
        public static string PrimVariant = "#749822";
        public static string TextColorOnPrim = "#fafafa";
        public static string TextColorOnPrimVariant = "#fafafa";

        /// <summary>
        /// The other six base colors, also overridable from the config file under their own field
        /// names.
        /// </summary>
        public static string BackgroundColor = "#ffffff";
        public static string ContextOnBackground = "#000000";
        public static string SurfaceColor = "#ffffff";
        public static string ContextOnSurface = "#000000";
        public static string ErrorColor = "#B00020";
        public static string ContextOnError = "#ffffff";

        #region Login

        // ========================= LoginPage Entity =========================
        public static string LoginEntryText = "96A821";
        /// <summary>
        /// Login page colors are plain literals that the loader never changes. The exceptions are
        /// LoginErrorLabelText and LoginErrorLabelBackground, which ApplyScheme reassigns.
        /// </summary>
        public static string LoginEntryPlaceholder = "96A821";
        public static string LoginEntryBackground = "FFFFFF";

        //Support Contact Details Label
        public static string LoginSupportPhoneNumber = "96A821";
        public static string LoginSupportEmail = "96A821";

        // ========================= LoginPage Button =========================
        public static string LoginButtonBackground = "00000000";
        public static string LoginButtonText = "ffffff";

        public static string LoginTextButtonText = "96A821";
        public static string LoginTextButtonBackground = "00000000";

        // ========================= Labels ========================= 
        // Secure Token Label
        public static string LoginSecurityToken = "ff1818";

        public static string LoginLabelText = "ff0000";
        public static string LoginTermsAndConditions = "0000ff";

        // ========================= Side Error ========================= 
        public static string LoginErrorLabelText = "ff0000";

        // Side Error Background
        public static string LoginErrorLabelBackground = "00000000";

        // ========================= LoginPage Background ========================= 
        public static string LoginBackground = "ffffff";

        /// <summary>
        /// Kept as a double, unlike the string colors around it, and not touched by any method
        /// here.
        /// </summary>
        public static double LoginEntryPlaceholderAlpha = 0.5;

        #endregion

        #region Register

        /// <summary>
        /// Register and company page colors are literals that no scheme method here reassigns.
        /// </summary>
        public static string RegisterEntryText = "000000";
        public static string RegisterEntryPlaceholder = "80000000";
        public static string RegisterEntryBackground = "ffffff";

        public static string RegisterButtonBackground = "96A821";
        public static string RegisterButtonText = "ffffff";        

        #endregion

        #region CompanyPage

        public static string CompanyPageBackground = "ffffff";        

        #endregion

        #region BrandedLogin

        /// <summary>
        /// The placeholder and unfocused entry colors stay literal; ApplyScheme does not reassign
        /// them.
        /// </summary>
        public static string BrandedLoginEntryPlaceholder = "FFA9A9A9";  
        
        /// <summary>
        /// These initializers copy the base value once, at type initialization; static fields
        /// initialize in textual order, so the base fields above are already set. Changing
        /// ContextOnSurface later does not reach this field until ApplyScheme runs again.
        /// </summary>
        public static string BrandedLoginEntryText = ContextOnSurface;
        public static string BrandedLoginEntryFocused = PrimVariant;
        public static string BrandedLoginEntryUnfocused = "FFA9A9A9";  
        public static string BrandedLoginEntryBackground = SurfaceColor;        

        /// <summary>
        /// Initial toggle colors only; ApplySchemeOnToggleButtons replaces all four with
        /// platform-specific values.
        /// </summary>
        public static string BrandedLoginToggle = Prim;        
        public static string BrandedLoginToggleBackground = TextColorOnPrim;
        public static string BrandedLoginToggleOff = "e3e3e3";
        public static string BrandedLoginToggleBackgroundOff = "808080";      

        public static string BrandedLoginTermsAndCondText = ContextOnBackground;
        public static string BrandedLoginPanelBackground = BackgroundColor;
        public static string BrandedLoginLabelPhone = TextColorOnPrim;
        public static string BrandedLoginLabelEmail = TextColorOnPrim;
        public static string BrandedLoginFooterBackground = Prim;
        public static string BrandedLoginForgotPassword = ContextOnBackground;
        public static string BrandedLoginLink = PrimVariant;
        /// <summary>
        /// ApplyScheme does not refresh this one, so it keeps the ContextOnBackground value from
        /// type initialization even after a config file changes that base color.
        /// </summary>
        public static string BrandedLoginRegisterText = ContextOnBackground;

        #endregion

        #region AV master
        /// <summary>
        /// Title bar and application grid colors are literals that no method here changes.
        /// </summary>
        public static string TitleBarText = "000000";
        public static string TitleBarBackground = "ffffff";
        public static string ApplicationsGridBackground = "ffffff";
        public static string ApplicationButtonText = "696C71";
        public static string ApplicationButtonBackground = "00000000";

        #endregion

        #region Toggle Button

        //these colors are overrided in Application Setup page...
        public static string ToggleButton = "";

        /// <summary>
        /// These four start empty and receive values only when ApplySchemeOnToggleButtons runs.
        /// </summary>
        public static string ToggleButtonBackground = "";
        public static string ToggleButtonOff = "";
        public static string ToggleButtonBackgroundOff = "";

        #endregion

        #region Device Selection

        /// <summary>
        /// ApplyScheme replaces every device selection color except
        /// DeviceSelectionSearchBackground, SubmitButton and SubmitButtonText.
        /// </summary>
        public static string DeviceSelectionButton = "FFD3D3D3";
        public static string DeviceSelectionButtonText = "000000";
        public static string DeviceSelectionBackground = "00ffffff";

        public static string DeviceSelectionText = "576680";

        public static string DeviceSelectionSearchText = "576680";
        public static string DeviceSelectionSearchBackground = "00000000";

        public static string DeviceListGroupIcon = "96A821";
        public static string DeviceSelectionGroupBackground = "96A821";
        public static string DeviceSelectionGroupText = "ffffff";

        public static string SubmitButton = "FFD3D3D3";
        public static string SubmitButtonText = "000000";

        #endregion

        #region Activity Indicator Popup

        /// <summary>
        /// Empty until ApplySchemeOnToggleButtons sets it to PrimVariant.
        /// </summary>
        public static string ActivityIndicator = "";
        public static string ActivityIndicatorBackground = "80000000";

        #endregion

        #region PullToRefresh 
        /// <summary>
        /// No method in this class assigns PullToRefresh, so it stays empty unless set elsewhere.
        /// </summary>
        public static string PullToRefresh = "";
        #endregion

        #region Spatility Maps 

        /// <summary>
        /// Map, trip, menu, offline, chart, combo box, tab, grid and media colors are fixed
        /// defaults outside the scheme methods.
        /// </summary>
        public static string Route = "00FF00";
        public static string PinText = "000000";        
        public static string PinBackgroundDefault = "0000ff"; 

        #endregion

        #region Drive Time Explorer

        public static string TripDetails = "ffffff";
        public static string TripDeviceGroup = "576680";
        public static string TripHeaderText = "ffffff";
        public static string TripHeaderBackground = "007293";
        public static string TripDetailsBackground = "00a9c4";

        public static string TripSelectedBackground = "3E9EDB";

        #endregion

        #region ContextMenu 
        public static string MenuBackground = "FFFFFF";
        public static string SeparatorColorContextMenu = "696C71";
        public static string MenuText = "576680";
        public static string MenuBorder = "e0e0e0";
        #endregion

        #region OfflineMode

        public static string OfflineModeBackground = "ff0000";
        public static string OfflineModeText = "ffffff";

        #endregion

        #region SfChart 

        public static string ChartLabel = "FFFFFF";
        public static string ChartBackground = "00000000";

        #endregion

        #region ComboBox 

        public static string ComboBoxBorder = "";
        public static string ComboBoxClearButton = "ff0000";
        public static string ComboBoxWatermark = "";

        #endregion        

        #region Tab

        public static string TabUnfocusedBackground = "00ffffff";
        public static string TabFocusedBackground = "00000000";

        #endregion

        #region Grid

        public static string GridSearchBackground = "ffffff";
        public static string GridSearchFocused = "FFA9A9A9";
        public static string GridSearchUnfocused = "FFA9A9A9";

        public static string GridHeaderBackground = "e0e0e0";
        public static string GridRecordBackground = "00000000";        
        public static string GridForeground = "FFFFFF";

        public static string GridText = "576680";
        public static string GridBorder = "e0e0e0";

        public static string GridColumnPhone = "000000";
        public static string GridColumnEmail = "0000ff";

        #endregion

        #region MultiMedia

        public static string MultiMediaLabel = "000000";
        public static string MultiMediaLabelEmail = "0000ff";

        #endregion

        #region ErrorPopup 
        /// <summary>
        /// Marked readonly, unlike the other fields, so these two cannot be reassigned after type
        /// initialization.
        /// </summary>
        public static readonly string ErrorPopupBorderColorHex = "e74c3c";
        public static readonly string ErrorPopupBackgroundColorHex = "ffffff";
        #endregion

        #region Separator
        public static string Separator = "000000";
        #endregion

        #region LateAdded

        /// <summary>
        /// This one is written with a leading '#', as the base palette is, while most fields in
        /// this class are not.
        /// </summary>
        public static string ButtonPressedBackground = "#A9A9A9";

        public static string DefaultBackground = "ffffff";
        public static string DefaultText = "000000";

        #endregion

        /// <summary>
        /// Reads Prim and PrimVariant at call time, so it must run after the base colors are final.
        /// The off-state colors are fixed literals on both branches.
        /// </summary>
        public static void ApplySchemeOnToggleButtons()
        {
            //Application Select Setup Screen ActivityIndicator
            ActivityIndicator = PrimVariant;

            // Any platform string other than "Android" takes the second branch.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                BrandedLoginToggle = Prim;
                BrandedLoginToggleBackground = PrimVariant;
                BrandedLoginToggleOff = "e3e3e3";
                BrandedLoginToggleBackgroundOff = "808080";

                ToggleButton = Prim;
                ToggleButtonBackground = PrimVariant;
                ToggleButtonOff = "e3e3e3";
                ToggleButtonBackgroundOff = "808080";
            }
            else
            {
                #region iPhone

                BrandedLoginToggle = "ffffff";
                BrandedLoginToggleBackground = Prim;
                BrandedLoginToggleOff = "ffffff";
                BrandedLoginToggleBackgroundOff = "808080";

                ToggleButton = "ffffff";
                ToggleButtonBackground = Prim;
                ToggleButtonOff = "ffffff";
                ToggleButtonBackgroundOff = "808080";

                #endregion
            }
        }

        /// <summary>
        /// Overwrites the derived login, error and device selection colors from the current base
        /// colors. Calling it again after changing a base color refreshes them; the toggle colors
        /// are left alone.
        /// </summary>
        public static void ApplyScheme()
        {
            BrandedLoginEntryText = ContextOnSurface;
            BrandedLoginEntryFocused = PrimVariant;
            BrandedLoginEntryBackground = SurfaceColor;
            BrandedLoginTermsAndCondText = ContextOnBackground;
            BrandedLoginPanelBackground = BackgroundColor;
            BrandedLoginLabelPhone = TextColorOnPrim;
            BrandedLoginLabelEmail = TextColorOnPrim;
            BrandedLoginFooterBackground = Prim;
            BrandedLoginForgotPassword = ContextOnBackground;
            BrandedLoginLink = PrimVariant;

            // The error label background takes ContextOnError, not the background color.
            LoginErrorLabelText = ErrorColor;
            LoginErrorLabelBackground = ContextOnError;

            DeviceSelectionButton = Prim;
            DeviceSelectionButtonText = TextColorOnPrim;

            DeviceSelectionText = ContextOnBackground;
            DeviceSelectionSearchText = ContextOnBackground;

            DeviceListGroupIcon = TextColorOnPrim;
            DeviceSelectionGroupBackground = Prim;
            DeviceSelectionGroupText = TextColorOnPrim;

            DeviceSelectionBackground = BackgroundColor;
        }

        /// <summary>
        /// If not Forced by Deault.... => Default is True and you can not override ApplyColorSchemeOnToggleButtons(For App Settings Page)
        /// From there Whenever....FALSE is set By Force.... respective Class will SetUp the Schema of ApplySchemeOnToggleButtons..
        /// </summary>
        /// <param name="brandedClass"></param>
        /// <param name="FileName"></param>
        /// <param name="ApplyColorSchemeOnToggleButtons"></param>
        public static void LoadConfigFile(Type brandedClass, string FileName, bool ApplyColorSchemeOnToggleButtons = true)
        {
            // The resource name is brandedClass's namespace, a dot, then FileName, looked up in
            // that type's assembly. For example, namespace "Brand.App" and "colors.json" give
            // "Brand.App.colors.json". Any exception, such as a missing resource or invalid JSON,
            // is swallowed. Assignments made before the failure remain, and ApplyScheme is
            // skipped.
            try
            {
                JObject jobject;
                using (var reader = new StreamReader(brandedClass.GetTypeInfo().Assembly.GetManifestResourceStream(brandedClass.Namespace + "." + FileName)))
                {
                    jobject = JObject.Parse(reader.ReadToEnd());
                }

                // Each key is optional: a missing key leaves the current value in place. A file
                // containing only "Prim" changes Prim and keeps the other nine base colors.
                Prim = jobject["Prim"]?.ToString() ?? Prim;
                TextColorOnPrim = jobject["TextColorOnPrim"]?.ToString() ?? TextColorOnPrim;
                PrimVariant = jobject["PrimVariant"]?.ToString() ?? PrimVariant;
                TextColorOnPrimVariant = jobject["TextColorOnPrimVariant"]?.ToString() ?? TextColorOnPrimVariant;

                BackgroundColor = jobject["BackgroundColor"]?.ToString() ?? BackgroundColor;
                ContextOnBackground = jobject["ContextOnBackground"]?.ToString() ?? ContextOnBackground;
                SurfaceColor = jobject["SurfaceColor"]?.ToString() ?? SurfaceColor;
                ContextOnSurface = jobject["ContextOnSurface"]?.ToString() ?? ContextOnSurface;
                ErrorColor = jobject["ErrorColor"]?.ToString() ?? ErrorColor;
                ContextOnError = jobject["ContextOnError"]?.ToString() ?? ContextOnError;

                // Runs after all ten base colors are read, so the derived colors reflect the file.
                ApplyScheme();

                // When false, the toggle colors keep what they had, which is empty strings unless
                // they were set earlier.
                if (ApplyColorSchemeOnToggleButtons)
                {
                    ApplySchemeOnToggleButtons();
                }
            }
            catch (Exception)
            {
                // Bypass error;
            }
        }
    }
}
