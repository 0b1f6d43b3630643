/*
 * Onboarding configuration: OnBoardingConfig bundles device, portal and certificate-service
 * settings. PortalConfig and CertificateConfig carry default paths and a map from certificate
 * kinds to paths. DeviceConfig and BackendConfig have no defaults. ComponentConfig and RepoConfig
 * are empty base classes. No class here has JSON attributes, so Json.NET maps them by their C#
 * property names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorsaLix.BaseKit.DTOs
{
    public class ComponentConfig
    {
    }

    public class OnBoardingConfig : ComponentConfig
    {
        public DeviceConfig Device { get; set; }
        public PortalConfig Portal { get; set; }

        public CertificateConfig CertificateService { get; set; }
    }

    public class DeviceConfig
    {
        public string Host { get; set; }

        public string SetupUrl { get; set; }

        public string ReBootUrl { get; set; }

        public string GetAttachedDevicesUrl { get; set; }

        public string StatusUrl { get; set; }
        public Dictionary<string, string> CertificatsUrl
        {
            get; set;
        }

        public string TokenUrl { get; set; }

        public string AttachedDevicesUrl { get; set; }
    }
    public class RepoConfig
    {

    }

    public class PortalConfig : RepoConfig
    {

        /// <summary>
        /// Contains a {0} placeholder, so it needs a value formatted in before use. DeviceGroupTree
        /// works the same way.
        /// </summary>
        public string ClientData { get; set; } = "m_clientdata/api/v2/relations/{0}/data/";

        public string ControlData { get; set; } = "m_controldata/api/v1/devicegroups/";


        public string DeviceGroupTree { get; set; } = "m_controldata/api/v1/devicegroups/{0}/complete-tree/";

        //nur für post!
        public string DeviceGroupCreation { get; set; } = "/m_controldata/api/v1/tcudevice/";
    }


    public class CertificateConfig
    {

        // The certificate server's address; the host points it elsewhere.
        public static string DefaultServer = "https://ca.example";

        /// <summary>
        /// Copied from the static DefaultServer when an instance is created, so a later change to
        /// DefaultServer affects only instances created after it.
        /// </summary>
        public string Server { get; set; } = DefaultServer;

        public string EcosystemCertificateName { get; set; } = "sampleco";

        /// <summary>
        /// Starts with four entries that map a kind name to an API path. Each path begins with a
        /// slash.
        /// </summary>
        public Dictionary<string, string> UrlMapping { get; set; }
             = new Dictionary<string, string>
             {
                 {"ca", "/api/ca-certificate" },
                 {"default", "/api/ecosystem" },
                 {"device", "/api/certificate-request" },
                 {"carootcert", "/api/root-certificate" }
             };

    }

    /// <summary>
    /// No property here has a default, so each stays null until it is set.
    /// </summary>
    public class BackendConfig
    {
        public Dictionary<string, string> RoutingMapping { get; set; }

        //oidc
        public string TokenUrl { get; set; }

        /*portal interface*/

        public string FieldInfoUrl { get; set; }

        public string DataUrl { get; set; }
    }
}
