using System.Threading.Tasks;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// Single sign-on through the company's sign-in provider (the portal replacement's company "sso").
    /// </summary>
    public class SingleSignOnTests
    {
        private static Phone StartSso(string portalUrl)
        {
            var phone = Phone.Start("LandaRia", portalUrl);
            phone.Type("Company key", "sso");
            phone.Tap("button \"OK\"");
            phone.Tap("button \"SSO Login\"");
            return phone;
        }

        [Fact]
        public async Task SsoLoginOpensTheUsersAppsAndLogoutOpensTheProvidersLogoutPage()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = StartSso(portal.Url);
            Assert.Contains("== SSO Company Applications (ApplicationsPage)", phone.Screen);
            phone.Tap("app-basic.png", "button");
            Assert.Contains("== Home (ApplicationPage)", phone.Screen);
            phone.Send("back");
            phone.Tap("toolbar \"Logout\"");
            phone.Answer("OK");
            Assert.Contains("-- web view at " + portal.Url + "tis/logout?client_id=norsalix-app", phone.Screen);
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
        }

        [Fact]
        public async Task SsoLoginRefusedByTheProviderShowsTheErrorAndLeavesTheUserAtTheLoginPage()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            portal.Store.Data["sign-in-provider"]["client-secret"] = "changed-secret";
            using var phone = StartSso(portal.Url);
            Assert.Contains("label \"There was an error while fetching JWT token.\"", phone.Screen);
            // The first back closes the error, the second leaves the provider's page.
            phone.Send("back");
            phone.Send("back");
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
        }
    }
}
