/*
 * Process-wide defaults: debug switches, branding and support details, timeouts, grid column
 * counts, date formats, server hosts, relative API paths with their placeholder tokens, header and
 * cookie names, and remote-setting keys. Plain static fields can be reassigned at run time, while
 * readonly and const members stay fixed. LoadConfigFile reads an embedded JSON resource and
 * overwrites some of the mutable fields. Code that reads branded values such as CompanyKey or the
 * Show flags should therefore run after it. The placeholder fields near the end spell out the
 * tokens that appear inside the path strings above them.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using NorsaLix.BaseKit.Elements;

namespace NorsaLix.BaseKit
{
    public static class DefaultSettings
    {
        /// <summary>
        /// Debug login switch and credentials. LoadConfigFile leaves this whole group untouched, so
        /// only code assignments change it.
        /// </summary>
        public static bool DebugAutoLogin = false;
        public static string DebugCompanyKey = "workshop1";
        public static string DebugLoginUser ="superadmin";
        public static string DebugLoginPass ="";
        public static string DebugFontFamily = null;

        /// <summary>
        /// Flag and URL for a debug workflow server; neither is read from the config file.
        /// </summary>
        public static bool UseDebugWorkflowServer = false;
        public static string DebugServerUrl = "http://192.168.0.5:8080/";


        /// <summary>
        /// Visibility flags for the terms, forgot-password and support contact items.
        /// LoadConfigFile can overwrite ShowTermsandCondition, ShowForgotPassword, ShowSupportMail
        /// and ShowPhoneNumber, but leaves UseBrandedColorForTermsAndCond and ShowWhatsappNumber at
        /// these values.
        /// </summary>
        public static bool ShowTermsandCondition = true;
        public static bool UseBrandedColorForTermsAndCond = false;
        public static bool ShowForgotPassword = true;
        public static bool ShowSupportMail = true;
        public static bool ShowPhoneNumber = true;
        public static bool ShowWhatsappNumber = true;

        /// <summary>
        /// Compiled fallbacks for the branded values. LoadConfigFile replaces every string from
        /// here to AppCenterIDs, using a MISSING_ marker or an empty string when a key is absent.
        /// These literals survive only if the file cannot be loaded, or if parsing AutoCompanyKey
        /// fails first.
        /// </summary>
        public static bool AutoCompanyKey = false;
        public static string CompanyKey = "workshop1";
        public static string PushNotificationApplicationId = "tmd";
        public static string SupportEmail = "support@vendor.example";
        public static string SupportPhoneNumber = "+00 0000 00000 000";
        public static string SupportWhatsappNumber = "+00 000 000 00 00";
        public static string TermsAndConditions = "http://www.terms.example/en/agb/";
        /// <summary>
        /// Semicolon-separated platform=id pairs, one for android and one for ios.
        /// </summary>
        public static string AppCenterIDs = "android=<android-app-center-id>;ios=<ios-app-center-id>";

        /// <summary>
        /// The unit is in each name: the reachability check allows one second and HTTP requests
        /// twenty.
        /// </summary>
        public static readonly int DataReloadIntervalSeconds = 30;
        public static readonly double ReachibilityCheckTimeoutSeconds = 1.0d;
        public static readonly double HttpRequestTimeoutSeconds = 20.0d;

        /// <summary>
        /// Grid column count per orientation: two in portrait, three in landscape.
        /// </summary>
        public static readonly int AppGridColumsPortrait = 2;
        public static readonly int AppGridColumsLandscape = 3;
        public static readonly double AppGridButtonMarginX = 0.1d;
        public static readonly double AppGridButtonMarginY = 0.1d;

        public static readonly string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public static readonly string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// The colons are escaped because custom TimeSpan format strings reject unescaped literal
        /// characters; a span of 1 h 5 min 9 s renders as 01:05:09.
        /// </summary>
        public static readonly string TimeSpanFormat = @"hh\:mm\:ss";
        /// <summary>
        /// The quoted part inserts a literal h and a line break, so 14:05 on the 3rd of July
        /// renders as 14:05h, a new line, then 03.07.
        /// </summary>
        public static readonly string ChartDateTimeFormat ="HH:mm'h\n'dd.MM.";

        public static readonly string TimeZoneUTC = "UTC";

        public static readonly string EmailPatternFormat =
            @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

        public static readonly int RequestLocationPermissionDelayMillis = 1000;
        /// <summary>
        /// Recipient of app feedback (user feedback) email
        /// </summary>
        public static readonly string EmailDefaultRecipient = "appfeedback@feedback.example";

        /// <summary>
        /// Connection defaults for Tmdc; all of them except TmdcRelativeUri are mutable.
        /// </summary>
        public static string TmdcDefaultUsername = "arena";
        public static string TmdcDefaultPassword = "<tmdc-password>";
        public static string TmdcDefaultHostname = "tmdc.vendor.example";
        public static int TmdcDefaultPort = 30054;
        public static string TmdcScheme = "https";
        public static readonly string TmdcRelativeUri = "api/v1/data";

        public static readonly string PushNotificationSenderIdAndroid = "<push-sender-id>";
        public static string PushSoundUri ="path";

        /// <summary>
        /// A const, so its value is copied into every assembly compiled against it; changing it
        /// means rebuilding those assemblies.
        /// </summary>
        public const string PushNotificationPersistanceKey = "push_registration_infos.json";

        public static readonly string ReverseGeocodeKey = "<reverse-geocode-key>";
        /// <summary>
        /// Four string.Format slots: {0} is the key, {1} and {2} are the two comma-joined parts of
        /// location, and {3} is the thumbMaps value.
        /// </summary>
        public static string ReverseGeocodeUrl = "http://www.mapquestapi.com/geocoding/v1/reverse?key={0}&location={1},{2}&thumbMaps={3}";
        public static readonly string ReverseGeocodeHeaderLanguage = "accept-language";
        public static readonly string ReverseGeocodeLanguageGB = "GB";

        public static string MasterServerHost = "appauth.vendor.example";
        public static string MasterServerUrl = "https://appauth.vendor.example";

        /// <summary>
        /// Computed on every read, so reassigning MasterServerUrl also changes this value.
        /// </summary>
        public static string CompanyLoginUrl => MasterServerUrl;

        /// <summary>
        /// Paths relative to a host. Some carry a string.Format {0} slot or a ___name___ token.
        /// </summary>
        public static readonly string UserLoginMobileUrl = "/m_usermanager/login/mobile/";
        public static readonly string UserLoginUrl = "/m_usermanager/login/";
        /// <summary>
        /// The ___userid___ token equals UrlDelimiter0 + UrlPlaceholderUserId + UrlDelimiter1.
        /// </summary>
        public static readonly string UserDataUrl = "/m_usermanager/api/v1/users/___userid___/";
        public static readonly string VerifyEmailUrl = "/m_usermanager/api/v1/users/email/verification/";
        public static readonly string ListApplicationsUrl = "/m_appbuilder/list-apps/";
        public static readonly string UIStructureUrl = "/m_appbuilder/get-app/";
        public static readonly string PartialUIUrl = "/get-app/partial/";
        public static readonly string PushRegisterUrl = "/m_appbuilder/register/";
        public static readonly string CompanyPingUrl = "/m_appbuilder/get-app/version/";
        public static readonly string ResetPasswordClaimUrl = "/m_usermanager/api/v2/users/password_reset/";
        public static readonly string ResetPasswordUrl = "/m_usermanager/api/v2/users/password_reset/";
        public static readonly string CandyStoreDeviceDataUrl = "m_candystore/datasource/{0}/data/";
        public static readonly string DevicesUrl = "/m_controldata/api/v1/devices/";
        public static readonly string DeviceGroupCreation = "/m_controldata/api/v1/tcudevice/";
        public static readonly string UrlDevicesAndGroups = "/m_controldata/api/v1/devicegroupsdevices/";
        public static readonly string UrlDeviceGroups = "m_controldata/api/v1/devicegroups/";

        public static readonly string SSEventsReportingPath = "/edge-api/lfv-reader-data-api/track-features-sse/";

        public static readonly string SSEventsReportingSourcePath = "/edge-api/lfv-reader-data-api/register-featuretracking-request-sse/";

        public static readonly string SSEventsReportingSourceDefinitionPath = "/edge-api/lfv-reader-config-api/datasource/";
        /// <summary>
        /// Each ___datasourceuid___ token in this group is the exact text of
        /// DefaultPlaceholderDatasourceUid.
        /// </summary>
        public static readonly string TimeSeriesPaginatedNonAggPath = "/edge-api/timeseries-reader-api/read_ts_data_paginated_non_agg/___datasourceuid___";
        public static readonly string DeviceDataPaginatedPath = "/edge-api/device-data-reader-api/read-paginated/___datasourceuid___";
        public static readonly string TripsReportingUrl = "/edge-api/trip-reader-api/tripagg/___datasourceuid___/filter/";
        public static readonly string TripPointsReportingUrl = "/edge-api/trip-reader-api/trip/___datasourceuid___/filter/";
        public static readonly string LastFeatureValuesUrl = "/edge-api/lfv-reader-data-api/lastfeaturevalues/___datasourceuid___";
        public static readonly string CustomerUUID = "/m_portalmanager/api/v1/customer/";
        public static readonly string CockpitUrl = "cockpit/";

        public static readonly string DeviceStatusUrl = "/edge-api/device-status-api/device-status/get";

        public static readonly string GetAssetUrl = "api/assets/v1/assets/{0}/";
        public static readonly string GetCostCenterForAssetUrl = "api/controldata/cost-centers/assets/{0}/";
        public static readonly string GetCostCentersNoPageUrl = "api/controldata/cost-centers/?no_page";



        public static readonly string GetContactUrl = "api/controldata/contacts/{0}/";
        /// <summary>
        /// {0} is the page number.
        /// </summary>
        public static readonly string GetContactsUrl = "api/controldata/contacts/?page={0}";
        public static readonly string UpdateContactUrl = "api/controldata/contacts/{0}/";
        public static readonly string AddContactUrl = "api/controldata/contacts/";
        public static readonly string UpdateCostCenterUrl = "/api/controldata/cost-centers/{0}/";
        public static readonly string DeleteContactsUrl = "/api/controldata/contacts/{0}/";
        public static readonly string SubscriberIdActionSeperator = "__";

        /// <summary>
        /// HeaderSessionIdName is the X-Session-Id header written in upper case, with an HTTP_
        /// prefix and underscores in place of hyphens.
        /// </summary>
        public static readonly string HeaderSessionIdName = "HTTP_X_SESSION_ID";
        public static readonly string HeaderSessionId = "X-Session-Id";
        public static readonly string HeaderCSRFToken = "X-CSRFToken";
        public static readonly string CookieCSRFToken = "csrftoken";
        public static readonly string CookieSessionId = "sessionid";

        public static readonly string ContentType = "application/json";
        public static readonly string ContentTypeTextEventStream = "text/event-stream";

        /// <summary>
        /// Uses named {from} and {to} tokens rather than numeric slots; string.Format would throw
        /// FormatException on it.
        /// </summary>
        public static readonly string UrlPatternTable = @"&start={from}&end={to}";

        /// <summary>
        /// Both delimiters are three underscores, so wrapping a placeholder name gives a token such
        /// as ___phoneid___ or ___device-id___.
        /// </summary>
        public static readonly string UrlDelimiter0 = "___";
        public static readonly string UrlDelimiter1 = "___";
        public static readonly string UrlPlaceholderPhoneId = "phoneid";
        public static readonly string UrlPlaceholderUserId = "userid";
        public static readonly string UrlPlaceholderUserName = "username";
        public static readonly string UrlPlaceholderDeviceUUID = "device-id";
        public static readonly string UrlPlaceholderDeviceDBId = "device-db-id";
        public static readonly string UrlPlaceholderDeviceName = "device-name";
        public static readonly string UrlPlaceholderDeviceImage = "device-image";
        public static readonly string UrlPlaceholderReverseGeocodeAddress = "reverse-geocode-address";
        /// <summary>
        /// Already-delimited tokens, unlike the bare names above.
        /// </summary>
        public static readonly string DefaultPlaceholderDeviceDbId = "___db-device-id___";
        public static readonly string DefaultPlaceholderDatasourceUid = "___datasourceuid___";
        public static readonly string UrlPlaceholderMapOptionsDeviceId = "device_id";
        public static readonly string UrlPlaceholderMapOptionsFeatureId = "feature_id";

        public static readonly string UrlPlaceholderMapOptionsFrom = "start_ts";
        public static readonly string UrlPlaceholderMapOptionsTo = "end_ts";

        // Remote settings
        public static readonly string GlobalDateTimeFormat = "global_datetime";
        public static readonly string GlobalDateFormat = "global_date";
        public static readonly string GlobalChartColors = "global_chart_colors";
        public static readonly string GlobalLinksByDeviceGroup = "global_links_by_device_group";

        public static readonly string LastUserPositionPath = "lastuserposition";

        // Default alert messages
        public static readonly string DefaultAlertCancelText = "Ok";
        public static readonly string DefaultAlertErrorTitle = "Error";
        /// <summary>
        /// Loads the configuration file from the type specified
        /// It expects the file to be an embedded resource named {namespace of the type}.{FileName} in the assembly of that type
        /// </summary>
        public static void LoadConfigFile(System.Type brandedClass, string FileName)
        {
            // Every failure below lands in the empty catch, whether a missing resource, malformed
            // JSON or an unparsable flag. Assignments made before the failure stay, and the
            // remaining fields keep their values.
            try
            {
                // The resource is looked up in the assembly that defines brandedClass, not in the
                // calling assembly.
                var asm = IntrospectionExtensions.GetTypeInfo(brandedClass).Assembly;
                string text;
                // The resource name is the type's namespace, a dot, then FileName: a type in
                // Brand.App with FileName config.json gives Brand.App.config.json. If no such
                // resource exists, GetManifestResourceStream returns null and the StreamReader
                // constructor throws, so nothing is changed.
                using (var stream = new StreamReader(asm.GetManifestResourceStream(brandedClass.Namespace + "." + FileName)))
                {
                    text = stream.ReadToEnd();
                }
                // JObject.Parse throws if the text is not a JSON object, before any field is
                // assigned.
                var json = JObject.Parse(text);
                // Flag pattern: a missing or empty key keeps the current value. Otherwise
                // bool.Parse accepts true or false in any letter case, so a JSON true (whose
                // ToString gives True) works. A value such as yes throws and stops every later
                // assignment.
                AutoCompanyKey = string.IsNullOrEmpty(json["AutoCompanyKey"]?.ToString()) ? AutoCompanyKey : bool.Parse(json["AutoCompanyKey"].ToString());

                // String pattern: unlike the flags, a missing key does not keep the compiled
                // default. CompanyKey, AppCenterIDs and PushNotificationApplicationId get a
                // MISSING_ marker, and the support and terms fields become empty.
                CompanyKey = json["CompanyKey"]?.ToString() ?? "MISSING_COMPANY_KEY";
				AppCenterIDs = json["AppCenterIDs"]?.ToString() ?? "MISSING_APP_CENTER_ID";
				PushNotificationApplicationId = json["PushNotificationApplicationId"]?.ToString() ?? "MISSING_APP_ID";
                SupportEmail = json["SupportEmail"]?.ToString() ?? "";
                SupportPhoneNumber = json["SupportPhoneNumber"]?.ToString() ?? "";
                SupportWhatsappNumber = json["SupportWhatsappNumber"]?.ToString() ?? "";
                TermsAndConditions = json["TermsAndConditions"]?.ToString() ?? "";

                // These flags are assigned after the strings, so a bad flag here leaves the
                // strings already updated and the flags after it unchanged.
                ShowTermsandCondition = string.IsNullOrEmpty(json["ShowTermsandCondition"]?.ToString()) ? ShowTermsandCondition : bool.Parse(json["ShowTermsandCondition"].ToString());
				ShowForgotPassword = string.IsNullOrEmpty(json["ShowForgotPassword"]?.ToString()) ? ShowForgotPassword : bool.Parse(json["ShowForgotPassword"].ToString());
				ShowSupportMail = string.IsNullOrEmpty(json["ShowSupportMail"]?.ToString()) ? ShowSupportMail : bool.Parse(json["ShowSupportMail"].ToString());
				ShowPhoneNumber = string.IsNullOrEmpty(json["ShowPhoneNumber"]?.ToString()) ? ShowPhoneNumber : bool.Parse(json["ShowPhoneNumber"].ToString());


            }
            catch (System.Exception)
            {
                // No file containing the data, lets try keep moving

            }
        }
    }
}
