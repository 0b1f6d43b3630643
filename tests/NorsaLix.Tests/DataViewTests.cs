using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using NorsaLix.BaseKit.Utils.Converters;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// The basic application's profile, chart, table and device selection screens, through the host.
    /// </summary>
    public class DataViewTests
    {
        [Fact]
        public async Task ProfileSavesTheUserAndTheDevicesNameAndPhotoAndBackLinksReturnHome()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            lock (portal.Store.Lock)
            {
                portal.Store.Find("users", "id", "1")["firstname"] = null;
            }
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Profile and device\"");
            Assert.Contains("entry \"alice@demo.test\"", phone.Screen);
            Assert.Contains("entry \"Truck 1\"", phone.Screen);

            phone.Type("First name", "Alicia");
            phone.Type("label \"Password\"", "newpass123");
            phone.Type("Repeat password", "newpass123");
            phone.Tap("button \"Save\"");
            Assert.Contains("The data was updated.", phone.Screen);
            phone.Answer("OK");
            var user = portal.Store.Find("users", "id", "1");
            Assert.Equal("Alicia", user["firstname"].ToString());
            Assert.Equal("newpass123", user["password"].ToString());
            phone.Send("back");
            Assert.Contains("button \"Charts and gauges\"", phone.Screen);
            phone.Tap("button \"Profile and device\"");
            Assert.Contains("entry \"Alicia\"", phone.Screen);

            phone.Type("label \"Name\"", "Truck One");
            phone.Send("tap " + (phone.Number("Tap the image to change it.") - 1));
            phone.Tap("button \"Save device\"");
            phone.Answer("OK");
            var device = portal.Store.Find("devices", "id", "1");
            Assert.Equal("Truck One", device["name"].ToString());
            Assert.Contains(portal.Store.Uploads.Keys, name => device["image"].ToString().EndsWith("/media/" + name));
        }

        [Fact]
        public async Task ChartsShowTheSelectedDevicesSeriesAndGaugesTheirValues()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Charts and gauges\"");

            Assert.DoesNotContain("could not be built", phone.Screen);
            // Line and bar chart: Truck 1's speed and fuel, the last sample 53.1 km/h and 48 %.
            Assert.Equal(2, phone.Screen.Split("label \"Speed: (").Length - 1);
            Assert.Contains("; 53.1)\"", phone.Screen);
            Assert.Contains("; 48)\"", phone.Screen);
            // Both circular gauges point at the speed KPI, the linear gauge shows the fuel KPI.
            Assert.Equal(2, phone.Screen.Split("label \"57 (0 - 200)\"").Length - 1);
            Assert.Contains("label \"73\"", phone.Screen);
        }

        [Fact]
        public async Task DeviceSelectionPicksTheDeviceThatFillsTheTexts()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            Assert.Contains("button \"Device: Truck 1\"", phone.Screen);

            phone.Tap("Device: Truck 1");
            Assert.Contains("== Device selection (DeviceSelectionPage)", phone.Screen);
            Assert.Contains("label \"Trucks\"", phone.Screen);
            phone.Send("tap " + (phone.Number("label \"Truck 2\"") - 1));
            phone.Send("back");
            Assert.Contains("button \"Device: Truck 2\"", phone.Screen);
        }

        [Fact]
        public async Task TablesShowRowsAndTheDeviceGridSearchesAndFollowsTheTappedDevice()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            lock (portal.Store.Lock)
            {
                portal.Store.Arr("datasources")[1]["series"]["dev-uuid-1"]["101"][8][1] = 104.4;
            }
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Tables and grids\"");

            Assert.DoesNotContain("could not be built", phone.Screen);
            // The table, by speed descending as numbers; the drivers grid from client data.
            Assert.True(phone.Screen.IndexOf("label \"104.4\"") < phone.Screen.IndexOf("label \"58.2\""));
            Assert.True(phone.Screen.IndexOf("label \"58.2\"") < phone.Screen.IndexOf("label \"20.8\""));
            Assert.Contains("label \"B-123\"", phone.Screen);
            // The device grid: a row per device, the speed cell from each device's callback.
            Assert.Contains("label \"59.8\"", phone.Screen);

            phone.Type("Search devices", "van");
            Assert.DoesNotContain("label \"Truck 2\"", phone.Screen);
            phone.Send("tap " + (phone.Number("label \"Van 1\"") - 1));
            Assert.Contains("label \"Details of Van 1\"", phone.Screen);
        }

        [Fact]
        public async Task ClientDataGridCreatesTheDevicesRelationFromTheTemplate()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Tables and grids\"");

            var relation = portal.Store.Find("relations", "name", "checklist-dev-uuid-1");
            Assert.NotNull(relation);
            Assert.Equal(new[] { "item", "done" }, relation["fields"].AsArray().Select(f => f["name"].ToString()));
            Assert.Equal(2, relation["rows"].AsArray().Count);
            Assert.Contains("entry \"Tyres\"", phone.Screen);

            // Another phone finds that relation emptied and fills it from the template again.
            lock (portal.Store.Lock)
            {
                relation["rows"].AsArray().Clear();
            }
            using var other = Phone.OpenApp(portal.Url);
            other.Tap("button \"Tables and grids\"");
            Assert.Equal(2, relation["rows"].AsArray().Count);
            Assert.Contains("entry \"Tyres\"", other.Screen);
        }

        [Fact]
        public async Task TableLoadsTheNextPageWhenItsLastRowAppearsAndShowsEachDevicesOwnRows()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Tables and grids\"");

            // Page 1 is the last day (down to 20.8), page 2 the day before (61.5, 12.3), appended.
            Assert.True(phone.Screen.IndexOf("label \"20.8\"") < phone.Screen.IndexOf("label \"61.5\""));
            Assert.True(phone.Screen.IndexOf("label \"61.5\"") < phone.Screen.IndexOf("label \"12.3\""));

            // Two devices, no order-by column: Truck 2's row at its own time is shown too.
            lock (portal.Store.Lock)
            {
                var table = portal.Store.Container("tbl-telemetry");
                table.Remove("order-by");
                table["devices"] = new JsonArray("1", "2");
                portal.Store.Arr("datasources")[1]["series"]["dev-uuid-2"] = new JsonObject { ["101"] = new JsonArray(new JsonArray(portal.Store.Abs(-1800), 33.3)) };
            }
            using var other = Phone.OpenApp(portal.Url);
            other.Tap("button \"Tables and grids\"");
            Assert.Contains("label \"53.1\"", other.Screen);
            Assert.Contains("label \"33.3\"", other.Screen);
        }

        [Fact]
        public void TableTimeCodesPageBackThroughConsecutiveWindowsEndingNow()
        {
            Assert.InRange((DateTime.Now - DateTimeCodeConverter.CodeToToDateTime("LAST_7_DAYS", 1)).TotalSeconds, -5, 5);
            foreach (var code in new[] { "LAST_7_DAYS", "LAST_2_HOURS", "LAST_30_MINUTES", "ThisWeek" })
            {
                for (int page = 1; page <= 2; page++)
                {
                    Assert.InRange((DateTimeCodeConverter.CodeToToDateTime(code, page + 1) - DateTimeCodeConverter.CodeFromToDateTime(code, page)).TotalSeconds, -5, 5);
                }
            }
        }

        [Fact]
        public async Task ClientDataGridAddsRenamesAndDeletesRows()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Tables and grids\"");
            Assert.Contains("picker \"\" = \"Tyres\" of Tyres | Lights", phone.Screen);
            var rows = portal.Store.Find("relations", "name", "checklist-dev-uuid-1")["rows"].AsArray();

            void Act(string action, string name)
            {
                phone.Send("tap " + (phone.Number("picker \"\" = ") - 1));
                phone.Tap("button \"" + action + "\"");
                if (name != null)
                {
                    phone.Type("entry", name);
                }
                phone.Tap("button \"OK\"");
            }

            Act("Add checklist", "Brakes");
            Assert.Contains("picker \"\" = \"Brakes\" of Tyres | Lights | Brakes", phone.Screen);
            Assert.Equal("Brakes", rows[2]["row_data"][0].ToString());
            Act("Rename", "Pads");
            Assert.Contains("picker \"\" = \"Pads\" of Tyres | Lights | Pads", phone.Screen);
            Assert.Equal("Pads", rows[2]["row_data"][0].ToString());
            Act("Delete", null);
            Assert.Contains("of Tyres | Lights\n", phone.Screen);
            Assert.Equal(2, rows.Count);

            // With every row deleted, a rename finds no row and changes nothing.
            Act("Delete", null);
            Act("Delete", null);
            Assert.Empty(rows);
            Act("Rename", "Pads");
            Assert.False(phone.Ended);
            Assert.Empty(rows);
        }

        [Fact]
        public async Task AppGrepListsTheTcusAndTheirLogLinesInTheDateRange()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            phone.Tap("button \"Tables and grids\"");
            phone.Tap("button \"TCU list\"");
            Assert.Contains("label \"TCU-0003\"", phone.Screen);
            phone.Send("tap " + (phone.Number("label \"TCU 1\"") - 1));
            Assert.Contains("entry \"TCU-0001\"", phone.Screen);

            string Day(int days) => System.DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
            phone.Type("Date from", Day(-10));
            phone.Type("Date to", Day(-5));
            phone.Tap("button \"Load TCU data\"");
            Assert.Contains("label \"No data\"", phone.Screen);

            phone.Type("Date from", Day(-2));
            phone.Type("Date to", Day(1));
            phone.Tap("button \"Load TCU data\"");
            // TCU 1's two log lines, not those of TCU 2.
            Assert.Contains("label \"{\"101\":40,\"102\":80}\"", phone.Screen);
            Assert.Contains("label \"{\"101\":43,\"102\":77}\"", phone.Screen);
            Assert.DoesNotContain("\"101\":41", phone.Screen);
        }

        [Fact]
        public async Task MenuEntriesShowAppInfoRefreshReloadOpenPagesAndLogOut()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url);
            void Menu(string entry)
            {
                // The menu stays open after entries that leave the page as it is.
                if (!phone.Screen.Contains("label \"" + entry + "\""))
                {
                    phone.Tap("toolbar \"☰\"");
                }
                phone.Tap("label \"" + entry + "\"", "button");
            }

            Menu("App info");
            Assert.Contains("!! choose \"App details\"", phone.Screen);
            phone.Answer("OK");
            lock (portal.Store.Lock)
            {
                portal.Store.Data["values"]["odometer"]["data"] = "1300 km";
            }
            Assert.Contains("label \"1200 km\"", phone.Screen);
            Menu("Refresh data");
            Assert.Contains("label \"1300 km\"", phone.Screen);
            lock (portal.Store.Lock)
            {
                var app = portal.Store.Find("applications", "id", "app-basic");
                app["ui"]["gui-content"]["containers"][0]["containers"][0]["i18n"]["en"]["text"] = "Hello ___username___";
            }
            Menu("Reload");
            Assert.Contains("label \"Hello alice\"", phone.Screen);
            Menu("Device selection");
            Assert.Contains("(DeviceSelectionPage)", phone.Screen);
            phone.Send("back");
            Menu("Cockpit");
            Assert.Contains("(CockpitPage)", phone.Screen);
            phone.Send("back");
            Menu("Logout");
            Assert.Contains("!! alert \"Logout\"", phone.Screen);
            phone.Answer("OK");
            Assert.Contains("(NorsaLixLoginPage)", phone.Screen);
        }

        [Fact]
        public async Task DrawerShowsTheUserAndItsEntriesSwitchesTheLanguageAndFollowsItsLinks()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = Phone.OpenApp(portal.Url, "field");
            phone.Tap("toolbar \"☰\"");
            Assert.Matches("label \"Logged in as\"\n.*label \"alice\"\n.*picker \"\" = \"English\"", phone.Screen);
            // Pinned entries stand below the others.
            Assert.Matches("label \"Jobs today\"[\\s\\S]*label \"App info\"[\\s\\S]*label \"Refresh data\"\n.*\n.*label \"Logout\"", phone.Screen);
            phone.Pick("picker", "Deutsch");
            phone.Send("wait 1");
            Assert.Contains("label \"Guten Morgen\"", phone.Screen);
            phone.Tap("toolbar \"☰\"");
            Assert.Contains("label \"Angemeldet als\"", phone.Screen);
            // Each entry's tile stands just above its label.
            phone.Send("tap " + (phone.Number("label \"Jobs today\"") - 1));
            Assert.Contains("label \"Heute keine Auftraege\"", phone.Screen);
        }
    }
}
