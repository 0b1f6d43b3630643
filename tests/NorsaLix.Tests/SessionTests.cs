using System.Threading.Tasks;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// The session jobs of both heads, from the start, through the host.
    /// </summary>
    public class SessionTests
    {
        private static void EnterCompany(Phone phone, string key)
        {
            phone.Type("Company key", key);
            phone.Tap("button \"OK\"");
        }

        [Fact]
        public async Task LandaRiaStartsOnTheCompanyPageThenTheStoredSessionThenTheLoginPage()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            string data;
            using (var phone = Phone.Start("LandaRia", portal.Url))
            {
                Assert.Contains("(NorsaLixCompanyKeyPage)", phone.Screen);
                EnterCompany(phone, "demo");
                Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
                phone.LogIn("alice", "alice-pass");
                Assert.Contains("== Demo Company Applications (ApplicationsPage)", phone.Screen);
                data = phone.DataFolder;
            }
            using (var phone = Phone.Start("LandaRia", portal.Url, data))
            {
                Assert.Contains("(LandaRialicationsPage)", phone.Screen);
                Assert.Contains("label \"Basic\"", phone.Screen);
                phone.Tap("toolbar \"Logout\"");
                phone.Answer("OK");
                Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
            }
            using (var phone = Phone.Start("LandaRia", portal.Url, data))
            {
                Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
            }
        }

        [Fact]
        public async Task WelmeVikAuthenticatesItsOwnCompanyKeyWhateverIsStored()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            string data = Phone.NewDataFolder();
            using (var phone = Phone.Start("LandaRia", portal.Url, data))
            {
                EnterCompany(phone, "acme");
                phone.LogIn("alice", "alice-pass");
                Assert.Contains("== Acme Company Applications", phone.Screen);
            }
            using (var phone = Phone.Start("WelmeVik", portal.Url, data))
            {
                Assert.Contains("(ALVAVEXLoginPage)", phone.Screen);
                phone.LogIn("alice", "alice-pass");
                Assert.Contains("== Demo Company Applications", phone.Screen);
            }
        }

        [Fact]
        public async Task CompanyKeyPageRefusesAnEmptyOrUnknownKey()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("LandaRia", portal.Url);

            phone.Tap("button \"OK\"");
            Assert.Contains("!! alert \"Error\": Please enter the company key.", phone.Screen);
            phone.Answer("OK");
            EnterCompany(phone, "no-such-company");
            Assert.Contains("!! alert \"Error\": Unknown company key.", phone.Screen);
            Assert.Contains("(NorsaLixCompanyKeyPage)", phone.Screen);
        }

        [Fact]
        public async Task LoginRefusesEmptyFieldsAndAWrongPasswordAndSendsTheUnverifiedUserToVerifyTheEmail()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("LandaRia", portal.Url);
            EnterCompany(phone, "demo");

            phone.LogIn("", "");
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
            Assert.Contains("Wrong user name or password.", phone.Screen);
            phone.LogIn("alice", "wrong");
            Assert.Contains("Wrong user name or password.", phone.Screen);

            phone.LogIn("bob", "bob-pass");
            Assert.Contains("(BrandedRegisterPage)", phone.Screen);
            phone.Type("e-mail below", "bob@demo.test");
            phone.Tap("switch off");
            phone.Tap("button \"SAVE\"");
            Assert.Contains("A confirmation e-mail has been sent.", phone.Screen);
            phone.Answer("OK");
            phone.LogIn("bob", "bob-pass");
            Assert.Contains("(BrandedRegisterPage)", phone.Screen);
            Assert.Contains("button \"Resend the confirmation e-mail\"", phone.Screen);
        }

        [Fact]
        public async Task AForgottenPasswordIsResetWithTheMailedToken()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("LandaRia", portal.Url);
            EnterCompany(phone, "demo");

            phone.Tap("button \"Forgot your password?\"");
            phone.Type("E-mail", "alice@demo.test");
            phone.Tap("button \"Send\"");
            Assert.Contains("E-mail sent to: alice@demo.test", phone.Screen);
            phone.Answer("OK");
            phone.Type("New password", "new-pass");
            phone.Type("Repeat password", "new-pass");
            phone.Send("type " + (phone.Number("Repeat password", "entry") + 2) + " " + portal.Store.LastResetToken);
            phone.Tap("button \"Send\"");
            phone.Answer("OK");

            phone.LogIn("alice", "new-pass");
            Assert.Contains("(ApplicationsPage)", phone.Screen);
        }

        [Fact]
        public async Task ApplicationsPageListsReloadsInformsSetsAndLogsOut()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("LandaRia", portal.Url);
            EnterCompany(phone, "demo");
            phone.LogIn("alice", "alice-pass");
            Assert.Contains("label \"Reporting\"", phone.Screen);

            phone.Tap("toolbar \"Reload apps\"");
            Assert.Contains("label \"Basic\"", phone.Screen);
            phone.Tap("toolbar \"App info\"");
            Assert.Contains("!! choose \"App details\":", phone.Screen);
            phone.Answer("Send information as e-mail");
            Assert.Contains("-- mail draft to ", phone.Screen);

            phone.Tap("toolbar \"Settings\"");
            phone.Tap("switch on");
            phone.Pick("Allow the screensaver", "Deutsch");
            // The settings page opens anew in the new language.
            Assert.Contains("label \"Sprache der App\"", phone.Screen);
            Assert.Contains("switch off", phone.Screen);
            phone.Send("back");
            Assert.Contains("== Demo Company Anwendungen", phone.Screen);

            phone.Tap("toolbar \"Cache leeren\"");
            Assert.Contains("label \"Basic\"", phone.Screen);
            phone.Tap("toolbar \"Abmelden\"");
            phone.Answer("OK");
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
        }

        [Fact]
        public async Task OpeningAnApplicationShowsItsPageWithTheMenu()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("WelmeVik", portal.Url);
            phone.LogIn("alice", "alice-pass");

            phone.Tap("app-basic.png", "button");
            Assert.Contains("== Home (ApplicationPage)", phone.Screen);
            phone.Tap("toolbar \"☰\"");
            Assert.Contains("label \"Refresh data\"", phone.Screen);
            Assert.Contains("label \"Logout\"", phone.Screen);
        }

        [Fact]
        public async Task LoginPageSupportContactsOpenTheDialerWhatsAppAndTheMailApp()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.Start("LandaRia", portal.Url);
            EnterCompany(phone, "demo");
            phone.Tap("label \"Hotline: ");
            Assert.Contains("-- opened tel:+00 000 000000", phone.Screen);
            phone.Tap("label \"WhatsApp: ");
            Assert.Contains("-- opened whatsapp://send/?phone=+000000000000", phone.Screen);
            phone.Tap("label \"E-mail: ");
            Assert.Contains("-- opened mailto://support@demo.example", phone.Screen);
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
        }
    }
}
