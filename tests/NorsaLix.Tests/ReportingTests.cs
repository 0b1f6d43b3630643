using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Reporting.Utils;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// Maps and reporting through the host, and the reporting payload rules.
    /// </summary>
    public class ReportingTests
    {
        private static Phone OpenApp(Portal.PortalServer portal, string app)
        {
            var phone = Phone.OpenApp(portal.Url, app.ToLowerInvariant());
            phone.Send("wait 2");
            return phone;
        }

        [Fact]
        public async Task MapShowsPoisRoutesNavigateOpensTheTargetAndUserPinTapOpensPopupAndLongPressSelectsTheDevice()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Basic");
            phone.Tap("button \"Maps\"");
            phone.Send("wait 1");
            Assert.Contains("you at 48.137,11.575", phone.Screen);
            Assert.Contains("pin \"Truck 2\" 52.52,13.405 At the Berlin depot", phone.Screen);
            Assert.Contains("route 1: 2 points #0000FF", phone.Screen);
            phone.Tap("button \"Navigate\"");
            Assert.Contains("-- opened geo:48.137,11.575", phone.Screen);
            phone.Tap("pin \"Truck 1\"");
            phone.Send("wait 1");
            Assert.Contains("label \"Depot Munich, open 6-22\"", phone.Screen);
            phone.Tap("info \"Truck 1\"");
            phone.Send("wait 1");
            Assert.Contains("label \"Details of Truck 1\"", phone.Screen);
        }

        [Fact]
        public async Task SelectedDevicesReachTheTimeseriesTableAndAlarmsShowTheLastValuesAndSubmitAChange()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Reporting");
            Assert.DoesNotContain("could not be built", phone.Screen);
            phone.Tap("label \"Trucks\"", "switch");
            phone.Tap("button \"Charts\"");
            phone.Tap("button \"Tables\"");
            phone.Send("wait 1");
            // Truck 1's and Truck 2's first speed and fuel values; Van 1 is not selected.
            Assert.Contains("label \"40.0\"", phone.Screen);
            Assert.Contains("label \"85\"", phone.Screen);
            Assert.DoesNotContain("label \"80\"", phone.Screen);
            phone.Tap("label \"Alarm\"", "tile");
            phone.Send("pick " + (phone.Number("button \"X\"") + 3) + " Devices");
            phone.Send("wait 1");
            Assert.Matches("label \"Truck 1\"\\n *\\d+ switch off", phone.Screen);
            Assert.Matches("label \"Truck 2\"\\n *\\d+ switch on", phone.Screen);
            phone.Send("tap " + Regex.Match(phone.Screen, "label \"Truck 1\"\\n *(\\d+) switch").Groups[1].Value);
            phone.Tap("button \"Submit\"");
            Assert.Contains("!! alert \"Updated\": The data was updated.", phone.Screen);
            Assert.Contains(portal.Store.CollectedData, d => d.ToJsonString().Contains("\"tcu_id\":\"dev-uuid-1\"") && d.ToJsonString().Contains("\"alarm-devices\":true"));
        }

        [Fact]
        public async Task PickedDevicesReachMapTablesAndChartAndPinsTakeTheirStatusColours()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Reporting");
            phone.Pick("= \"Device groups\"", "Devices");
            phone.Send("wait 1");
            phone.Tap("label \"Truck 1\"", "switch");
            phone.Tap("label \"Van 1\"", "switch");
            phone.Send("wait 2");
            // Truck 1 takes its alarm colour, Van 1 is offline; Truck 2 is gone.
            Assert.Matches("pin \"[^\"]*\" 48\\.1\\d*,11\\.\\d+ #(FF0000|00AA00)", phone.Screen);
            Assert.Matches("pin \"[^\"]*\" 53\\.\\d+,10\\.\\d+ #808080", phone.Screen);
            Assert.DoesNotContain(" 52.5", phone.Screen);
            // Van 1's first speed and fuel, each column once; both device data rows.
            Assert.Matches("tile \\(tap\\)\n *\\d+ label \"58.2\"\n *\\d+ label \"80\"\n *\\d+ tile", phone.Screen);
            Assert.Matches("label \"Van 1\"\n.*label \"OK\"\n.*label \"30000\"", phone.Screen);
            Assert.Contains("label \"10000\"", phone.Screen);

            phone.Tap("button \"Charts\"");
            phone.Tap("label \"Truck 1\"", "switch");
            phone.Tap("label \"Truck 2\"", "switch");
            phone.Send("wait 2");
            // Truck 2's and Van 1's last speeds end their series; Truck 1's series is gone.
            Assert.Contains("; 59.8)\"", phone.Screen);
            Assert.Contains("; 48.2)\"", phone.Screen);
            Assert.DoesNotContain("; 53.1)\"", phone.Screen);
            Assert.Matches("pin \"[^\"]*\" 52\\.5\\d*,13\\.4\\d* #(FF0000|00AA00)", phone.Screen);
            lock (portal.Store.Lock)
            {
                portal.Store.Find("devices", "uuid", "dev-uuid-2")["status"] = "OFFLINE";
            }
            phone.Send("wait 3");
            Assert.Matches("pin \"[^\"]*\" 52\\.5\\d*,13\\.4\\d* #808080", phone.Screen);
        }

        [Fact]
        public void TimeseriesPayloadCarriesTimeRangeSelectedDevicesAndPage()
        {
            var container = JsonConvert.DeserializeObject<TableReportContainer>(
                "{\"features\":[{\"id\":\"101\",\"title\":\"Speed\"}],\"from-ts\":\"LAST_2_DAYS\",\"last-ts\":\"now\"}");
            var devices = new List<string> { "dev-uuid-1", "dev-uuid-2" };
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            PaginatedRequest<TimeSeriesRequestDto> payload = new ReportingRequestPayloadBuilder()
                .BuildTimeSeriesRequestPayload(3, 50, container, devices, new List<EntityColumns>());

            Assert.Equal(3, payload.Page);
            Assert.Equal(50, payload.PageSize);
            Assert.Equal(devices, payload.RequestParams.DeviceUids);
            Assert.Equal(devices, payload.RequestParams.EntityFilter[0].EntryUidsToFilterBy);
            Assert.Equal(new[] { "101" }, payload.RequestParams.MeasureNames);
            Assert.InRange(payload.RequestParams.EndUnixTsMs, now - 5000, now + 5000);
            Assert.InRange(payload.RequestParams.EndUnixTsMs - payload.RequestParams.StartUnixTsMs, 2 * 86400000L - 5000, 2 * 86400000L + 5000);
        }
        [Fact]
        public async Task CostCenterOfTheSelectedDeviceEditsAddsAttachesAndRemovesContacts()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            lock (portal.Store.Lock)
            {
                portal.Store.Find("contacts", "id", "2").Remove("mobilephone_number");
            }
            using var phone = OpenApp(portal, "Basic");
            phone.Tap("button \"Cost centers\"");
            phone.Send("wait 1");
            // Truck 1's asset belongs to "Logistics" with Carol and Dan.
            Assert.Contains("entry \"Dan Drake\" (Name)", phone.Screen);
            phone.Type("Mobile number", "+49 999");
            phone.Tap("button \"Save\"");
            Assert.Equal("+49 999", (string)portal.Store.Find("contacts", "id", "1")["mobilephone_number"]);

            phone.Tap("button \"New contact\"");
            phone.Type("(Name)", "Frank Fox");
            phone.Type("(Mobile number)", "+49 5");
            phone.Type("(E-mail)", "frank@demo.test");
            phone.Tap("button \"New contact\"");
            phone.Send("wait 1");
            Assert.Contains("entry \"Frank Fox\" (Name)", phone.Screen);

            phone.Tap("button \"New contact\"");
            phone.Tap("button \"Add contact\"");
            phone.Send("wait 1");
            phone.Pick("picker", "Eve Evans");
            phone.Tap("button \"Attach\"");
            phone.Send("wait 1");
            // Dan's row: Save, then Remove.
            phone.Send("tap " + (phone.Number("entry \"Dan Drake\"", "button") + 1));
            phone.Answer("OK");
            phone.Send("wait 1");
            Assert.DoesNotContain("Dan Drake", phone.Screen);
            Assert.Contains("entry \"Eve Evans\" (Name)", phone.Screen);
            var contacts = portal.Store.Find("cost-centers", "id", "1")["contacts"].AsArray().Select(c => (int)c).ToList();
            Assert.Equal(new[] { 1, 3, 4 }, contacts.OrderBy(c => c));
        }
        [Fact]
        public async Task SelectedDeviceFillsDeviceDataTripTableAndChartAndTheChosenTripIsDrawn()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Reporting");
            // Truck 1 is the selected device: its device data row and its trips, newest first.
            Assert.Matches("label \"Truck 1\"\n.*label \"OK\"\n.*label \"10000\"", phone.Screen);
            Assert.DoesNotContain("label \"20000\"", phone.Screen);
            Assert.Matches("label \"12.5\"[\\s\\S]*label \"33.5\"", phone.Screen);
            Assert.DoesNotContain("label \"19.5\"", phone.Screen);
            phone.Tap("button \"Charts\"");
            phone.Send("wait 1");
            Assert.Contains("label \"Speed: (", phone.Screen);
            Assert.Contains("; 53.1)\"", phone.Screen);

            phone.Tap("button \"Trips\"");
            phone.Send("wait 1");
            Assert.Contains("label \"0 / 2\"", phone.Screen);
            phone.Tap("(1 h), 12.5\"", "switch");
            phone.Send("wait 1");
            Assert.Contains("label \"1 / 2\"", phone.Screen);
            Assert.Contains("pin \"Start\" 48.137,11.575", phone.Screen);
            Assert.Contains("pin \"Finish\" 48.152,11.596", phone.Screen);
            Assert.Contains("route trip-1: 4 points", phone.Screen);
            Assert.Contains("map snapshot trips", phone.Screen);
            // A trip the portal has no points for draws nothing.
            lock (portal.Store.Lock)
            {
                portal.Store.Arr("trip-points").OfType<System.Text.Json.Nodes.JsonObject>().Where(p => (string)p["trip_id"] == "trip-4").ToList().ForEach(p => portal.Store.Arr("trip-points").Remove(p));
            }
            phone.Tap("(1 h), 33.5\"", "switch");
            phone.Send("wait 1");
            Assert.Contains("label \"2 / 2\"", phone.Screen);
            Assert.DoesNotContain("route trip-4", phone.Screen);
        }
        [Fact]
        public async Task LiveStreamPutsTheDevicesOnTheReportingMap()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Reporting");
            phone.Send("wait 1");
            // The streamed positions of the three devices (they move with each message).
            Assert.Matches("pin \"[^\"]*\" 48\\.1\\d*,11\\.\\d+", phone.Screen);
            Assert.Matches("pin \"[^\"]*\" 52\\.5\\d*,13\\.4\\d*", phone.Screen);
            Assert.Matches("pin \"[^\"]*\" 53\\.\\d+,10\\.\\d+", phone.Screen);
            Assert.NotEmpty(portal.Store.SseRegistrations);
        }

        [Fact]
        public void TimeseriesRowsHoldingOnlyTheirTimeAreLeftOut()
        {
            var model = new NorsaLix.BaseKit.ViewModels.TimeseriesTableViewModel("[{\"ts\":\"1714982400000\",\"101\":\"40\"},{\"101\":\"41\"},{\"ts\":\"1714982400000\"}]");

            Assert.Equal(new[] { "40", "41" }, model.TimeseriesCollection.Select(row => (string)row.Values["101"]));
        }

        [Fact]
        public void PinColourComesFromTheFirstFormatterWhoseConditionHolds()
        {
            var formatter = JsonConvert.DeserializeObject<NorsaLix.BaseKit.Elements.ConditionalFormatter>(
                "{\"feature-id\":105,\"formatters\":[{\"color\":\"red\",\"conditions\":[\"=15\"]},{\"color\":\"amber\",\"conditions\":[\">=20 <=30\"]},{\"color\":\"green\",\"conditions\":[\">0\"]}]}");

            Assert.Equal("red", formatter.CalculateFeatureColorValue("15"));
            Assert.Equal("green", formatter.CalculateFeatureColorValue("1"));
            Assert.Equal("amber", formatter.CalculateFeatureColorValue("30"));
            Assert.Equal("green", formatter.CalculateFeatureColorValue("3"));
        }

        [Fact]
        public void StreamDataLineGivesEachDeviceItsFeatureValues()
        {
            const string line = "data: {\"deviceUidFeatureIdUnixTsFeatureValueMap\":{\"dev-uuid-1\":[{\"featureId\":103,\"unixTs\":1700000000000,\"featureValue\":48.137},"
                + "{\"featureId\":105,\"unixTs\":1700000000000,\"featureValue\":\"True\"}],\"dev-uuid-2\":[{\"featureId\":103,\"unixTs\":1700000000000,\"featureValue\":52.52}]}}";
            var data = JsonConvert.DeserializeObject<NorsaLix.BaseKit.DTOs.Reporting.DevicesLiveLocation>(line.Substring(line.IndexOf(':') + 1).Trim());

            Assert.Equal(new[] { "dev-uuid-1", "dev-uuid-2" }, data.deviceFeatures.Keys);
            var first = data.deviceFeatures["dev-uuid-1"];
            Assert.Equal(103, first[0].featureId);
            Assert.Equal(1700000000000, first[0].unixTs);
            Assert.Equal("48.137", Convert.ToString(first[0].featureValue, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("True", first[1].featureValue.ToString());
        }

        [Fact]
        public void DeviceDataAndTripPayloadsCarryPagingTimeRangeOrderAndTheSelectedDevice()
        {
            ClientServices.NewClient("http://127.0.0.1:1/");
            XLabs.Ioc.Resolver.Resolve<NorsaLix.BaseKit.Services.IKeyValueStoreService>().Save(NorsaLix.BaseKit.DefaultSettings.UrlPlaceholderDeviceUUID, "dev-uuid-2");
            var container = JsonConvert.DeserializeObject<TableReportContainer>(
                "{\"datasource-uuid\":\"ds\",\"features\":[{\"id\":\"name\"},{\"id\":\"odometer\",\"show-if-null\":true}],\"from-ts\":\"LAST_7_DAYS\",\"last-ts\":\"now\",\"order-by\":\"start_ts\",\"sort-type\":\"DESC\",\"result-max-count\":20}");
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), week = 7 * 86400000L;
            var builder = new ReportingRequestPayloadBuilder();

            var deviceData = builder.BuildDeviceDataRequestPayload(2, 25, container, new List<string> { "dev-uuid-1" });
            Assert.Equal(2, deviceData.Page);
            Assert.Equal(25, deviceData.PageSize);
            Assert.Equal(new[] { "dev-uuid-1" }, deviceData.RequestParams.DeviceUids);
            Assert.Equal(new[] { "name", "odometer" }, deviceData.RequestParams.ColumnNames);
            // Only columns not shown when empty are filtered on.
            Assert.Equal(new[] { "name" }, deviceData.RequestParams.ColumnFilters.Select(f => f.ColumnName));
            Assert.Equal("DESC", deviceData.RequestParams.SortOrder.Single().Order);
            Assert.InRange(deviceData.RequestParams.EndUnixTsMs - deviceData.RequestParams.StartUnixTsMs, week - 5000, week + 5000);

            var trips = builder.BuildTripsRequestPayload(container);
            Assert.Equal(new[] { "name", "odometer" }, trips.TripPropertiesToSelect.Select(c => c.ColumnName));
            Assert.Equal("DESC", trips.OrderingFilters.Single().OrderingFilterType);
            var conditions = trips.ConditionPlaceholders.Single().ConditionsHolder;
            Assert.Equal(new object[] { "dev-uuid-2" }, conditions.MultiDimensionConditions.Single().value);
            Assert.InRange(conditions.TimestampConditions[1].value, now - 5000, now + 5000);
            Assert.InRange(conditions.TimestampConditions[1].value - conditions.TimestampConditions[0].value, week - 5000, week + 5000);
            Assert.Equal(1, trips.PagingRequestParams.Page);
            Assert.Equal(20, trips.PagingRequestParams.ResultsPerPage);
            Assert.Equal(20, trips.MaxResultCount.MaxCount);
        }
        [Fact]
        public async Task MapOptionsTimeFrameAndDeviceSwitchReachTheBoundMap()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Basic");
            phone.Tap("button \"Maps\"");
            phone.Send("wait 1");
            // "Manual" from the last two days: Truck 1's two stored positions.
            Assert.Contains("pin \"Truck 1\" 48.167,11.605", phone.Screen);
            Assert.Contains("pin \"Truck 1\" 48.207,11.645", phone.Screen);
            phone.Tap("button \"Time\"");
            phone.Pick("= \"Manual\"", "Last Hour");
            phone.Send("wait 1");
            // The last hour holds only the newest position, drawn as a track.
            Assert.DoesNotContain("48.167,11.605", phone.Screen);
            Assert.Contains("48.207,11.645", phone.Screen);
            phone.Tap("button \"Devices\"");
            phone.Tap("label \"Trucks\"", "switch");
            phone.Send("wait 1");
            Assert.Contains("52.59,13.475", phone.Screen);
            Assert.DoesNotContain("53.621,10.063", phone.Screen);
        }

        [Fact]
        public async Task TripFilterListsTheRoutesOfTheTripKindAndTimeFrameAndTheBoundMapDrawsTheSelectedOne()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using (var phone = Phone.Start("WelmeVik", portal.Url))
            {
                phone.LogIn("alice", "alice-pass");
                phone.Tap("app-basic.png", "button");
                phone.Tap("button \"Trip routes\"");
                phone.Send("wait 1");
                // The last two days: both drives of Truck 1, newest first.
                Assert.Matches("label \"City loop\"[\\s\\S]*label \"Airport run\"", phone.Screen);
                phone.Pick("= \"Drives\"", "Deliveries");
                phone.Send("wait 1");
                Assert.DoesNotContain("City loop", phone.Screen);
                phone.Tap("label \"Freising parcels\"", "switch");
                phone.Send("wait 1");
                Assert.Contains("route : 3 points", phone.Screen);
                Assert.Contains("pin \"Finish\" 48.354,11.786", phone.Screen);
                phone.Pick("= \"Manual\"", "Last Hour");
                phone.Send("wait 1");
                Assert.DoesNotContain("Freising parcels", phone.Screen);
                Assert.DoesNotContain("route ", phone.Screen);
                phone.Pick("= \"Deliveries\"", "Drives");
                phone.Send("wait 1");
                Assert.Contains("label \"City loop\"", phone.Screen);
                Assert.DoesNotContain("Airport run", phone.Screen);
            }
            // LandaRia shows the same container through its own view.
            using var landaRia = OpenApp(portal, "Basic");
            landaRia.Tap("button \"Trip routes\"");
            landaRia.Send("wait 1");
            landaRia.Tap("label \"City loop\"", "switch");
            landaRia.Send("wait 1");
            Assert.Contains("pin \"Finish\" 48.16,11.62", landaRia.Screen);
        }

        [Fact]
        public async Task MapShareShowsItsHeaderAndTheSnapshotOfItsMapOptions()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Basic");
            phone.Tap("button \"Maps\"");
            phone.Send("wait 1");
            Assert.Matches("image https://127.0.0.1/h.png\n *\\d+ map snapshot map-opts\n", phone.Screen);
        }

        [Fact]
        public async Task StreamConfigurationFeedsTheLiveValueUntilTheStreamEnds()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            using var phone = OpenApp(portal, "Basic");
            phone.Tap("button \"Maps\"");
            // Truck 1's speeds arrive oldest first; the stream ends with the newest, 53.1.
            for (int i = 0; i < 10 && !phone.Screen.Contains("label \"40\""); i++)
            {
                phone.Send("wait 1");
            }
            Assert.Contains("label \"40\"", phone.Screen);
            for (int i = 0; i < 20 && !phone.Screen.Contains("label \"53.1\""); i++)
            {
                phone.Send("wait 2");
            }
            Assert.Contains("label \"53.1\"", phone.Screen);
            var registration = portal.Store.SseRegistrations.Values.Single(r => r["datasourceUid"].ToString() == "ds-uuid-1" && r["featureIds"].ToJsonString() == "[101]");
            Assert.Equal("[\"dev-uuid-1\"]", registration["deviceUids"].ToJsonString());
        }
    }
}
