/*
 * Sets the debug defaults in DefaultSettings. InitFirst calls this before loading config files.
 * Auto-login and the debug workflow server stay switched off.
 */
using NorsaLix.BaseKit;

namespace NorsaLix.BaseKit
{
    public static class AppSpecificConstants
    {
        public static void SetAppSpecificDefaults()
        {
            DefaultSettings.DebugAutoLogin = false;
            DefaultSettings.DebugCompanyKey = "demotest4u";
            DefaultSettings.DebugLoginUser = "superadmin";
            DefaultSettings.DebugLoginPass = "";
            DefaultSettings.DebugFontFamily = null;
            DefaultSettings.UseDebugWorkflowServer = false;
            DefaultSettings.DebugServerUrl = "http://192.168.0.5:8080/";            
        }
    }
}
