/*
 * Supplies the version string that startup compares with the stored one.
 */
namespace NorsaLix.BaseKit
{
    public class BuildInfo
    {
        public static string version = "1.0";

        public static string FullVersion
        {
            get { return version; }
        }        
    }
}
