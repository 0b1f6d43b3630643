using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// The basic application's content, live-value and form screens, through the host.
    /// </summary>
    public class ContentAndFormTests
    {
        // Logs alice in, opens "Basic", selects Truck 1 by name when asked, then the sub-screen.
        private static Phone Open(Portal.PortalServer portal, string screen, bool selectDevice = false)
        {
            var phone = Phone.OpenApp(portal.Url);
            if (selectDevice)
            {
                phone.Type("(Device name)", "Truck 1");
            }
            phone.Tap("button \"" + screen + "\"");
            return phone;
        }

        [Fact]
        public async Task ContentShowsTextMailImagesSizedLayoutTabsAndNamesAnUnsupportedType()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Open(portal, "Content", selectDevice: true);

            Assert.Contains("label \"Static content\"", phone.Screen);
            Assert.Contains("image https://127.0.0.1/logo.png", phone.Screen);
            Assert.Contains("image https://127.0.0.1/truck-1.png", phone.Screen);
            Assert.Contains("separator 360x6", phone.Screen);
            Assert.Contains("separator 180x6", phone.Screen);
            Assert.Contains("label \"Container type not supported: hologram\"", phone.Screen);
            phone.Tap("support@demo.test");
            Assert.Contains("-- opened mailto:support@demo.test", phone.Screen);
            Assert.Contains("label \"Info tab text\"", phone.Screen);
            phone.Tap("button \"More\"");
            Assert.Contains("label \"More tab text\"", phone.Screen);
            Assert.DoesNotContain("Info tab text", phone.Screen);
        }

        [Fact]
        public async Task LiveValuesShowThePortalsValuesReloadOnTheirIntervalAndTheSingleSelectionSavesItsRow()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Open(portal, "Live values");

            Assert.Contains("label \"57\"", phone.Screen);
            Assert.Contains("image https://127.0.0.1/status-ok.png", phone.Screen);
            Assert.Contains("entry \"Alice\"", phone.Screen);
            Assert.Contains("entry \"B-123\"", phone.Screen);
            lock (portal.Store.Lock)
            {
                portal.Store.Data["values"]["speed"]["data"] = "88";
                portal.Store.Data["values"]["status-image"]["data"] = "80";
            }
            phone.Send("wait 4");
            Assert.Contains("label \"88\"", phone.Screen);
            Assert.Contains("image https://127.0.0.1/status-alert.png", phone.Screen);

            // The single selection writes the edited row back; the next load shows it.
            phone.Type("entry \"Alice\"", "Alicia");
            phone.Type("entry \"B-123\"", "B-777");
            phone.Tap("button \"Save\"");
            phone.Send("back");
            phone.Tap("button \"Live values\"");
            Assert.Contains("entry \"Alicia\"", phone.Screen);
            Assert.Contains("entry \"B-777\"", phone.Screen);
            lock (portal.Store.Lock)
            {
                Assert.Equal("[\"Alicia\",\"B-777\"]", portal.Store.Find("relations", "id", "1")["rows"][0]["row_data"].ToJsonString());
                portal.Store.Find("relations", "id", "1")["rows"].AsArray().RemoveAt(0);
            }
            phone.Tap("button \"Save\"");
            Assert.Contains("!! alert \"Request error\": The entry could not be saved.", phone.Screen);
        }

        [Fact]
        public async Task ASubmittedFormReachesTheCollectorWithEveryInput()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Open(portal, "Forms", selectDevice: true);

            Assert.Contains("entry \"Alice Archer\" (Driver)", phone.Screen);
            Assert.Contains("entry \"Location: Marienplatz 1, Munich\" (Place)", phone.Screen);
            Assert.Contains("entry \"Truck 1\" (Device)", phone.Screen);
            Assert.Contains("= \"Eco\" of Eco | Sport", phone.Screen);
            Assert.Contains("= \"Bob\" of Alice | Bob", phone.Screen);
            phone.Type("(Mileage)", "2000000");
            Assert.Contains("entry \"1000000\" (Mileage)", phone.Screen);
            phone.Type("(Mileage)", "12345");
            phone.Send("type " + phone.Number("date 20") + " 2024-05-06");
            phone.Type("(Device)", "Truck One");
            phone.Pick("of Eco", "Sport");
            phone.Tap("button \"Submit\"");
            phone.Send("wait 10");

            Assert.Contains("!! alert \"Form sent\": Sent", phone.Screen);
            var sent = portal.Store.CollectedData.Single().ToJsonString();
            foreach (var pair in new[] { "\"driver\":\"Alice Archer\"", "\"mileage\":\"12345\"", "\"mode\":\"sport\"", "\"driver-id\":\"Bob\"",
                "\"submitted\":\"1\"", "\"place\":\"Location: Marienplatz 1, Munich\"", "\"date\":\"2024-05-06" })
            {
                Assert.Contains(pair, sent);
            }
            Assert.Equal("Truck One", portal.Store.Find("devices", "id", "1")["name"].ToString());
        }

        [Fact]
        public async Task AnEmptyRequiredFieldShowsItsMessageAndSendsNothingAndTickedOptionsAreSentTogether()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            lock (portal.Store.Lock)
            {
                portal.Store.Container("sel-mode")["multi"] = true;
                // An untouched country field, looked up in the countries; a gear select whose
                // options the portal never sent, switched off by its enabled callback.
                var inputs = portal.Store.Container("f-report")["containers"].AsArray();
                inputs.Add(JsonNode.Parse("{\"type\":\"input\",\"id\":\"in-country\",\"key\":\"country\",\"placeholder\":\"Country\",\"position\":12,\"datatype\":{\"name\":\"Text\"},"
                    + "\"form-check\":{\"enabled\":true,\"message\":\"Unknown country\",\"must-contain-any\":{\"relation-url\":\"/m_clientdata/api/v2/relations/15/data\",\"filter\":{\"column-name\":\"0\",\"convert-case\":\"UPPER\"}}}}"));
                inputs.Add(JsonNode.Parse("{\"type\":\"select\",\"id\":\"sel-gear\",\"key\":\"gear\",\"position\":13,\"callback\":\"/m_appbuilder/data/mode/\",\"enabled-callback\":\"/m_appbuilder/data/gear-enabled/\"}"));
                portal.Store.Data["values"]["gear-enabled"] = new JsonObject { ["data"] = false };
            }
            using var phone = Open(portal, "Forms");
            Assert.Contains("picker \"\" = \"\" of  (disabled)", phone.Screen);

            phone.Type("(Driver)", "");
            phone.Tap("button \"Submit\"");
            phone.Send("wait 3");
            Assert.Contains("!! alert \"Error\": Driver required", phone.Screen);
            Assert.Empty(portal.Store.CollectedData);

            phone.Answer("OK");
            phone.Type("(Country)", "at");
            phone.Type("(Driver)", "Dan");
            phone.Send("tap " + (phone.Number("label \"eco\"") - 1));
            phone.Send("tap " + (phone.Number("label \"sport\"") - 1));
            phone.Tap("button \"Submit\"");
            phone.Send("wait 2");
            var sent = portal.Store.CollectedData.Single().ToJsonString();
            Assert.Contains("\"mode\":\"eco,sport\"", sent);
            Assert.Contains("\"country\":\"AT\"", sent);
            Assert.DoesNotContain("Unknown error", phone.Screen);
        }

        [Fact]
        public async Task ToggleTimerClockRefreshAndButtonsActOnThePortalAndTheScreen()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Open(portal, "Forms");

            Assert.Contains("label \"" + DateTime.Now.ToString("yyyy-MM-dd"), phone.Screen);
            Assert.Contains("label \"00:00:00\"", phone.Screen);
            phone.Tap("label \"Light off\"", "button");
            Assert.Contains("label \"Light on\"", phone.Screen);
            Assert.True(portal.Store.Data["values"]["light"]["enabled"].GetValue<bool>());
            phone.Send("wait 2");
            Assert.DoesNotContain("label \"00:00:00\"", phone.Screen);

            lock (portal.Store.Lock)
            {
                portal.Store.Data["values"]["driver"]["data"] = "Carol Cooper";
            }
            phone.Tap("button \"Refresh\"");
            Assert.Contains("entry \"Carol Cooper\" (Driver)", phone.Screen);

            phone.Tap("button \"Validate\"");
            Assert.Contains("== Details (ApplicationSubPage)", phone.Screen);
            phone.Send("back");
            phone.Tap("button \"Home\"");
            Assert.Contains("button \"Live values\"", phone.Screen);
        }

        [Fact]
        public async Task WorkflowToggleAsksStaysPendingUntilTheDeviceReportsTheRequestedStateAndRemembersItAcrossARestart()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            const string Pending = "image \\(StreamImageSource\\) \\(tap\\)\\n *\\d+ label \"Engine";
            string data;
            using (var phone = Open(portal, "Forms"))
            {
                phone.Send("wait 1");
                phone.Tap("label \"Engine off\"", "button");
                Assert.Contains("!! alert \"Confirmation\": Switch the engine? [Yes] [No]", phone.Screen);
                phone.Answer("Yes");
                phone.Send("wait 1");
                Assert.Contains(portal.Store.CollectedData, d => d.ToJsonString().Contains("\"engine\":\"True\""));
                data = phone.DataFolder;
            }
            // The device still reports the engine off: after a restart the request is shown pending.
            using (var phone = Phone.Start("LandaRia", portal.Url, data))
            {
                phone.Tap("app-basic.png", "button");
                phone.Tap("button \"Forms\"");
                phone.Send("wait 1");
                Assert.Matches(Pending, phone.Screen);
                phone.Send("tap " + (phone.Number("label \"Engine on\"") - 1));
                Assert.Contains("!! alert \"Alarm\": The alarm is not confirmed yet.", phone.Screen);
                phone.Answer("OK");
                lock (portal.Store.Lock)
                {
                    portal.Store.Arr("datasources")[0]["series"]["dev-uuid-1"]["107"][0][1] = "True";
                }
                phone.Send("back");
                phone.Tap("button \"Forms\"");
                phone.Send("wait 2");
                Assert.Contains("label \"Engine", phone.Screen);
                Assert.DoesNotMatch(Pending, phone.Screen);
            }
        }
    }
}
