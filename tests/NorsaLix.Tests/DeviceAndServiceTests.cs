using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Utils.Miscellaneous;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// Device onboarding, web and hybrid views, AR, signature and photo and the background
    /// services, through the host on the basic application's sub-screens.
    /// </summary>
    public class DeviceAndServiceTests
    {
        private static Phone OpenBasic(string portalUrl, string screen)
        {
            var phone = Phone.Start("LandaRia", portalUrl);
            phone.Type("Company key", "demo");
            phone.Tap("button \"OK\"");
            phone.Type("User name", "alice");
            phone.Type("Password", "alice-pass");
            if (phone.Screen.Contains("switch off"))
            {
                phone.Tap("switch off");
            }
            phone.Tap("button \"Login\"");
            phone.Tap("app-basic.png", "button");
            phone.Tap("button \"" + screen + "\"");
            return phone;
        }

        [Fact]
        public void CodeCheckDigitIsTheWeightedSumsLastDigit()
        {
            Assert.Equal(2, SimpleCRC.GetChecksum_DigitCode128("AB"));
            Assert.Equal("GW12345678,secret", SimpleCRC.CheckAndStripChecksum("GW123456781,secret0"));
            Assert.Null(SimpleCRC.CheckAndStripChecksum("GW123456782,secret0"));
        }

        [Fact]
        public async Task GatewayIsAddedThroughItsWifiSetUpPlacedAndTransferredToThePortal()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Onboarding");
            Assert.Contains("label \"Trucks\"", phone.Screen);
            phone.Pick("picker", "Gateway (WiFi)");
            phone.Type("WiFi name", "GW123456782");
            Assert.Contains("!! alert \"Error\"", phone.Screen);
            phone.Answer("OK");
            phone.Type("WiFi name", "GW123456781");
            phone.Type("Password", "secret0");
            phone.Tap("button \"Connect\"");
            Assert.Contains("(WifiSetupPage)", phone.Screen);
            Assert.Contains("of DE | AT | CH", phone.Screen);
            phone.Pick("picker", "DE");
            phone.Tap("button \"Submit\"");
            Assert.Contains("The device is ready.", phone.Screen);
            Assert.True(portal.Store.DeviceForms.ContainsKey("token1.cgi") && portal.Store.DeviceForms.ContainsKey("wifi"));
            phone.Tap("button \"Location\"");
            Assert.Contains("(LocationSelectionPage)", phone.Screen);
            phone.Send("tap " + (phone.Number("label \"Trucks\"") - 1));
            phone.Send("back");
            Assert.Contains("label \"Trucks\"", phone.Screen);
            phone.Tap("button \"Reboot\"");
            Assert.Equal(1, (long)portal.Store.Data["iot"]["reboots"]);
            phone.Send("back");
            phone.Tap("button \"Onboarding\"");
            Assert.Contains("label \"GW12345678\"", phone.Screen);
            phone.Tap("button \"Send\"");
            Assert.Contains("2 devices sent", phone.Screen);
            Assert.Contains(portal.Store.Arr("devices"), d => (string)d["name"] == "GW12345678");
            Assert.Contains(portal.Store.CertificateRequests, r => (string)r["name"] == "GW12345678");
        }

        [Fact]
        public async Task TrackedTargetOfTheDownloadedDatabaseShowsItsOverlayAndSendsTheWorkflowKey()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "AR");
            Assert.Contains("no target valve2", phone.Send("track valve2"));
            Assert.DoesNotContain("Pump P-1", phone.Screen);
            phone.Send("track pump");
            Assert.Contains("label \"Pump P-1: pressure ok\"", phone.Screen);
            Assert.Contains(portal.Store.CollectedData, data => data.ToJsonString().Contains("\"seen\"") && data.ToJsonString().Contains("pump"));
        }

        [Fact]
        public async Task WebPageShowsTheHybridAndThePlainWebViewsAddresses()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Web");
            Assert.Contains("hybrid web cockpit/", phone.Screen);
            Assert.Contains("web https://127.0.0.1/help.html", phone.Screen);
        }

        private static void GroupAction(Phone phone, string group, string action, string name)
        {
            phone.Send("hold " + phone.Number("label \"" + group + "\""));
            phone.Tap("button \"" + action + "\"");
            if (name != null)
            {
                phone.Type("entry", name);
            }
            phone.Tap("button \"OK\"");
        }

        [Fact]
        public async Task LongPressedGroupGetsAChildASiblingANewNameAndIsDeletedOnThePortal()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Onboarding");
            System.Text.Json.Nodes.JsonObject Group(string name) => portal.Store.Arr("groups").OfType<System.Text.Json.Nodes.JsonObject>().FirstOrDefault(g => (string)g["name"] == name);
            GroupAction(phone, "Trucks", "Add sublocation", "Dock");
            Assert.Contains("label \"Dock\"", phone.Screen);
            Assert.Equal(2, (long)Group("Dock")["parent_id"]);
            GroupAction(phone, "Dock", "Rename", "Dock A");
            Assert.Contains("label \"Dock A\"", phone.Screen);
            Assert.NotNull(Group("Dock A"));
            GroupAction(phone, "Vans", "Add location", "Cars");
            Assert.Equal(1, (long)Group("Cars")["parent_id"]);
            GroupAction(phone, "Dock A", "Delete", null);
            Assert.DoesNotContain("Dock A", phone.Screen);
            Assert.Null(Group("Dock A"));
        }

        [Fact]
        public async Task OldDeviceTypedAndNewDeviceScannedAreReplacedOnThePortal()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Onboarding");
            phone.Type("Old Device", "Truck 29");
            Assert.Contains("entry \"Truck 2\" (disabled)", phone.Screen);
            phone.Send("tap " + phone.Number("New Device", "button"));
            phone.Answer("1TR123450,28");
            phone.Tap("button \"Replace\"");
            Assert.Contains("!! alert \"Info\": The data was updated.", phone.Screen);
            var devices = portal.Store.Arr("devices").OfType<System.Text.Json.Nodes.JsonObject>().ToList();
            var replacement = devices.Single(d => (string)d["name"] == "TR12345");
            Assert.Equal("[2]", replacement["groups"].ToJsonString());
            Assert.False((bool)devices.Single(d => (string)d["name"] == "Truck 2")["enabled"]);
        }
    }
}
