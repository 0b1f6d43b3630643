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
            var phone = Phone.OpenApp(portalUrl);
            if (screen != null)
            {
                phone.Tap("button \"" + screen + "\"");
            }
            return phone;
        }

        [Fact]
        public void CodeCheckDigitIsTheWeightedSumsLastDigit()
        {
            Assert.Equal(2, SimpleCRC.GetChecksum_DigitCode128("AB"));
            Assert.Equal("GW12345678,secret", SimpleCRC.CheckAndStripChecksum("GW123456781,secret0"));
            Assert.Null(SimpleCRC.CheckAndStripChecksum("GW123456782,secret0"));
            Assert.Null(SimpleCRC.CheckAndStripChecksum("GW123456781,secret0,"));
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
            Assert.Contains("= \"DE\" of DE | AT | CH", phone.Screen);
            phone.Pick("picker", "AT");
            phone.Tap("button \"Submit\"");
            Assert.Contains("The device is ready.", phone.Screen);
            Assert.True(portal.Store.DeviceForms.ContainsKey("token1.cgi"));
            Assert.Contains("country=AT", portal.Store.DeviceForms["wifi"]);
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
            // A refused certificate request stops the transfer: nothing is sent, the gateway stays.
            lock (portal.Store.Lock)
            {
                portal.Store.Arr("ecosystems")[0]["id"] = "eco-gone";
            }
            phone.Tap("button \"Send\"");
            Assert.DoesNotContain("devices sent", phone.Screen);
            Assert.DoesNotContain(portal.Store.Arr("devices"), d => (string)d["name"] == "GW12345678");
            Assert.Contains("label \"GW12345678\"", phone.Screen);
            lock (portal.Store.Lock)
            {
                portal.Store.Arr("ecosystems")[0]["id"] = "eco-1";
            }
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
            phone.Type("New Device", "Truck 29");
            phone.Tap("button \"Replace\"");
            Assert.Contains("!! alert \"Info\": Please select other devices.", phone.Screen);
            phone.Answer("OK");
            phone.Send("tap " + phone.Number("New Device", "button"));
            phone.Answer("1TR123450,28");
            phone.Tap("button \"Replace\"");
            Assert.Contains("!! alert \"Info\": The data was updated.", phone.Screen);
            var devices = portal.Store.Arr("devices").OfType<System.Text.Json.Nodes.JsonObject>().ToList();
            var replacement = devices.Single(d => (string)d["name"] == "TR12345");
            Assert.Equal("[2]", replacement["groups"].ToJsonString());
            Assert.False((bool)devices.Single(d => (string)d["name"] == "Truck 2")["enabled"]);
        }

        [Fact]
        public async Task CockpitEntryOfTheDrawerShowsTheCompanysCockpitPage()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, null);
            phone.Send("tap 1");
            phone.Tap("label \"Cockpit\"", "button");
            Assert.Contains("(CockpitPage)", phone.Screen);
            Assert.Contains("web " + portal.Url + "cockpit/", phone.Screen);
        }

        private static string[] Positions(Portal.PortalServer portal) =>
            portal.Store.CollectedData.Select(data => data.ToJsonString()).Where(data => data.Contains("\"latitude\":\"48.137\"")).ToArray();

        // The drawer's switch of the background sender (the drawer stays open after it).
        private static void Switch(Phone phone)
        {
            if (!phone.Screen.Contains("Position sending"))
            {
                phone.Send("tap 1");
            }
            phone.Tap("label \"Position sending\"", "button");
        }

        [Fact]
        public async Task SenderQueuesPositionsOnItsIntervalKeepsThemWhileTheCollectorIsDownAndSendsThemWhenItIsBack()
        {
            var portal = await Portal.PortalServer.StartAsync();
            string data = Phone.NewDataFolder();
            string queue = System.IO.Path.Combine(data, "Documents", "backgroundsenderqueue.json");
            int sent;
            using (var phone = Phone.OpenApp(portal.Url, "reporting", data))
            {
                phone.Send("wait 3");
                Assert.Contains(Positions(portal), p => p.Contains("\"dev-uuid-1\"") && p.Contains("\"app-id\":\"app-reporting\"") && p.Contains("\"longitude\":\"11.575\"") && !p.Contains("altitude"));
                Switch(phone);
                sent = Positions(portal).Length;
                phone.Send("wait 3");
                Assert.Equal(sent, Positions(portal).Length);
                await portal.DisposeAsync();
                Switch(phone);
                phone.Send("wait 5");
                Assert.Contains("48.137", System.IO.File.ReadAllText(queue));
                Assert.Equal(sent, Positions(portal).Length);
            }
            int queued = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(queue)).AsArray().Count;
            Assert.True(queued >= 2);
            int port = new System.Uri(portal.Url).Port;
            await using var back = await Portal.PortalServer.StartAsync(port, null, portal.Store);
            using (var phone = Phone.Start("LandaRia", back.Url, data))
            {
                phone.Tap("app-reporting.png", "button");
                phone.Send("wait 3");
                Assert.True(Positions(back).Length >= sent + queued + 1);
                Assert.DoesNotContain("48.137", System.IO.File.ReadAllText(queue));
            }
        }

        [Fact]
        public async Task AnExceptionTheAppLeavesUnhandledEndsItAndItsCrashReportGoesOutWithTheNextUpdate()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            string data = Phone.NewDataFolder();
            // Truck 1's first streamed speed is a text the live gauge cannot read.
            lock (portal.Store.Lock)
            {
                portal.Store.Arr("datasources")[0]["series"]["dev-uuid-1"]["101"][0][1] = "n/a";
            }
            using (var phone = Phone.OpenApp(portal.Url, "basic", data))
            {
                phone.Tap("button \"Maps\"");
                for (int i = 0; i < 10 && !phone.Ended; i++)
                {
                    phone.Send("wait 1");
                }
                Assert.True(phone.Ended);
            }
            // The report waits in the sender's queue and goes out with the next update.
            using var again = Phone.Start("LandaRia", portal.Url, data);
            again.Tap("app-reporting.png", "button");
            again.Send("wait 3");
            var report = portal.Store.CollectedData.Select(d => d.ToJsonString()).Single(d => d.Contains("crashreport-msg"));
            Assert.Contains("n/a\\u0027 was not in a correct format.\"", report);
            Assert.Contains("CircularGaugeView", report);
        }

        [Fact]
        public async Task WithThePortalDownTheBannerShowsAndOnboardingReadsItsCopiesAndWhenItIsBackTheNextLoadSendsTheOfflineGroup()
        {
            var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Onboarding");
            await portal.DisposeAsync();
            phone.Send("wait 2");
            Assert.Contains("label \"No Internet connection\"", phone.Screen);
            phone.Send("back");
            Assert.Contains("label \"No Internet connection\"", phone.Screen);
            phone.Tap("button \"Live values\"");
            phone.Send("wait 1");
            Assert.Contains("label \"No Internet connection\"", phone.Screen);
            phone.Send("back");
            phone.Tap("button \"Onboarding\"");
            Assert.Contains("label \"Vans\"", phone.Screen);
            phone.Pick("picker", "Gateway (WiFi)");
            Assert.Contains("label \"WiFi name (SSID)\"", phone.Screen);
            GroupAction(phone, "Trucks", "Add sublocation", "Dock");
            Assert.Contains("label \"Dock\"", phone.Screen);
            await using var back = await Portal.PortalServer.StartAsync(new System.Uri(portal.Url).Port, null, portal.Store);
            phone.Send("wait 2");
            Assert.DoesNotContain("No Internet connection", phone.Screen);
            Assert.DoesNotContain(back.Store.Arr("groups"), g => (string)g["name"] == "Dock");
            phone.Send("back");
            phone.Tap("button \"Onboarding\"");
            Assert.Contains(back.Store.Arr("groups"), g => (string)g["name"] == "Dock" && (long)g["parent_id"] == 2);
            phone.Send("tap " + (phone.Number("label \"Trucks\"") - 2));
            Assert.Contains("label \"Dock\"", phone.Screen);
        }

        [Fact]
        public async Task SignatureDrawnOnItsPadAndCameraPhotoAreSentAsBase64ImagesToTheCollector()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, "Web");
            phone.Tap("button \"Sign\"");
            Assert.Contains("(SignaturePage)", phone.Screen);
            phone.Tap("button \"OK\"");
            Assert.Contains("(SignaturePage)", phone.Screen);
            phone.Tap("signature pad");
            Assert.Contains("signature pad, 1 strokes", phone.Screen);
            phone.Tap("button \"OK\"");
            phone.Send("wait 2");
            Assert.Contains("button \"Photo\"", phone.Screen);
            phone.Tap("button \"Photo\"");
            phone.Answer("Camera");
            phone.Send("wait 2");
            var sent = portal.Store.CollectedData.Select(data => data["dev-uuid-1"]).ToList();
            Assert.Contains(sent, update => ((string)update["signature"])?.StartsWith("iVBORw0KGgo") == true);
            Assert.Contains(sent, update => (string)update["photo"] == Host.Camera.BlankPng);
        }

        [Fact]
        public async Task PushTokenIsRegisteredAndPayloadsRunTheirCommandShowAndConfirmToTheCollector()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenBasic(portal.Url, null);
            Assert.Contains(portal.Store.PushRegistrations, r => ((string)r["token"]).StartsWith("push-host-") && (long)r["user"] == 1);
            string callback = ",\"callback\":\"" + portal.Url + "\"";
            phone.Send("push {\"type\":\"Info\",\"key\":\"job-7\"" + callback + ",\"message\":\"{\\\"cmd\\\":\\\"CGPS\\\",\\\"lat\\\":\\\"52.52\\\",\\\"lng\\\":\\\"13.405\\\",\\\"distance\\\":\\\"1000\\\",\\\"msg\\\":\\\"Far from Berlin\\\"}\"}");
            Assert.Contains("!! choose \"Far from Berlin\"", phone.Screen);
            Assert.Contains("!! alert \"Info\": Far from Berlin", phone.Screen);
            phone.Answer("OK");
            phone.Answer("OK");
            phone.Send("push {\"type\":\"YesNo\",\"key\":\"job-8\"" + callback + ",\"message\":\"Start the tour?\"}");
            phone.Answer("Cancel");
            phone.Send("push {\"type\":\"Silent\",\"key\":\"job-9\"" + callback + "}");
            Assert.DoesNotContain("!!", phone.Screen);
            var confirmations = portal.Store.CollectedData.Select(data => data.AsObject().First().Value).ToList();
            Assert.Contains(confirmations, c => (string)c["identifier"] == "job-7" && (string)c["accepted"] == "True");
            Assert.Contains(confirmations, c => (string)c["identifier"] == "job-8" && (string)c["accepted"] == "False");
            Assert.DoesNotContain(confirmations, c => (string)c["identifier"] == "job-9");
        }

        [Fact]
        public async Task NewAppVersionClearsTheCachedFilesAtStart()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            string data = Phone.NewDataFolder(), documents = System.IO.Path.Combine(data, "Documents");
            System.IO.Directory.CreateDirectory(documents);
            foreach (string file in new[] { "applications_info_OLD", "0123456789ABCDEF0123456789ABCDEF", "notes" })
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(documents, file), "{}");
            }
            System.IO.File.WriteAllText(System.IO.Path.Combine(documents, "app_version"), "\"0.9\"");
            using (Phone.Start("LandaRia", portal.Url, data))
            {
            }
            Assert.Equal(new[] { "app_version", "notes" }, System.IO.Directory.GetFiles(documents).Select(System.IO.Path.GetFileName).Where(f => f != "data.db").OrderBy(f => f, System.StringComparer.Ordinal));
            Assert.Equal("\"1.0\"", System.IO.File.ReadAllText(System.IO.Path.Combine(documents, "app_version")));
        }
    }
}
