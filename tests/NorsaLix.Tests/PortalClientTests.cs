using System.Linq;
using System.Threading.Tasks;
using NorsaLix.BaseKit;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Elements;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Responses;
using XLabs.Ioc;
using Xunit;

namespace NorsaLix.Tests
{
    /// <summary>
    /// The client the app registers (NorsaLixClientCacheEnhanced around NorsaLixHttpClient) against
    /// the portal replacement.
    /// </summary>
    public class PortalClientTests
    {
        private static Credentials Alice(string password = "alice-pass")
        {
            return new Credentials { UserName = "alice", Password = password, CompanyKey = "demo" };
        }

        [Fact]
        public async Task CompanyLoginApplicationsAndUIStructure()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            var client = ClientServices.NewClient(portal.Url);

            var company = await client.GetCompanyAsync("demo");
            Assert.False(company.IsError());
            Assert.Equal(portal.Url, company.Company.CompanyBaseUrl);
            Resolver.Resolve<ApplicationData>().CurrentCompany = company.Company;
            Assert.False((await client.LoginAsync(Alice())).IsError());
            Assert.False(string.IsNullOrEmpty(client.GetCurrentUser().SessionId));

            var applications = await client.GetApplicationsAsync(false);
            Assert.Contains(applications.Applications, app => app.Id == "app-basic");
            var ui = await client.GetUIStructureAsync("app-basic", false);
            Assert.Equal("home", ui.UIBase.UIStructure.Root.Id);
            Assert.DoesNotContain(ui.UIBase.UIStructure.Elements, container => container is InvalidContainer);
        }

        [Fact]
        public async Task WrongPasswordAndUnknownCompanyKeyGiveErrors()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            var client = ClientServices.NewClient(portal.Url);

            var company = await client.GetCompanyAsync("no-such-company");
            Assert.True(company.IsError());
            Assert.Equal("UNKNOWN_COMPANY_KEY", company.GetErrorMessage());

            await client.GetCompanyAsync("demo");
            var login = await client.LoginAsync(Alice("wrong"));
            Assert.True(login.IsError());
            Assert.Equal(ErrorTypes.Unauthorized.ErrorCode, login.Error.ErrorCode);
        }

        [Fact]
        public async Task UserDetailsPutThroughThePlaceholderUrlChangeTheNextGet()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            var client = ClientServices.NewClient(portal.Url);
            await client.GetCompanyAsync("demo");
            await client.LoginAsync(Alice());
            Resolver.Resolve<IKeyValueStoreService>().Save(DefaultSettings.UrlPlaceholderUserId, client.GetCurrentUser().UserId.ToString());

            var details = await client.GetDataAsync<UserDetailGetResponse>(DefaultSettings.UserDataUrl);
            Assert.Equal("alice", details.UserName);
            var update = new UserDetailRequest { UserName = details.UserName, Email = details.Email, FirstName = "Alicia", LastName = details.LastName };
            Assert.False((await client.PutDataAsync<UserDetailRequest, UserDetailGetResponse>(DefaultSettings.UserDataUrl, update)).IsError());

            Assert.Equal("Alicia", (await client.GetDataAsync<UserDetailGetResponse>(DefaultSettings.UserDataUrl)).FirstName);
        }

        [Fact]
        public async Task DevicesLeaveOutDisabledDevicesAndEmptyGroupsUnlessAsked()
        {
            await using var portal = await Portal.PortalServer.StartAsync();
            var client = ClientServices.NewClient(portal.Url);
            Resolver.Resolve<ApplicationData>().CurrentCompany = (await client.GetCompanyAsync("demo")).Company;
            await client.LoginAsync(Alice());
            lock (portal.Store.Lock)
            {
                portal.Store.Data["devices"][2]["enabled"] = false;
            }

            var groups = (await client.GetDevicesAsync("app-basic", false)).ResultList;
            Assert.Equal(new[] { "Trucks" }, groups.Select(group => group.Name));
            Assert.Equal(2, groups[0].Devices.Count);
            var all = (await client.GetDevicesAsync("app-basic", false, false, true)).ResultList;
            Assert.Equal(new[] { "Fleet", "Trucks", "Vans" }, all.Select(group => group.Name).OrderBy(name => name));
            Assert.Single(all.Single(group => group.Name == "Vans").Devices);
        }
    }
}
