// Stand-in for a company's sign-in provider (single sign-on), which can't be had here: its authorize,
// token and logout addresses, served by the portal replacement on 127.0.0.1, and the portal's trade
// of the provider's token for a session (the company's portal-token-url).
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Portal
{
    public sealed partial class PortalServer
    {
        // One-time codes and access tokens the provider issued, each for a user id.
        private readonly Dictionary<string, long> _providerCodes = new Dictionary<string, long>();
        private readonly Dictionary<string, long> _providerTokens = new Dictionary<string, long>();

        /// <summary>
        /// The seed gives the provider's addresses as paths of this portal.
        /// </summary>
        private void ProviderUrls(JsonNode company)
        {
            foreach (var key in new[] { "tis-authorize-url", "tis-token-url", "tis-logout-url" })
            {
                if (S(company[key])?.StartsWith('/') == true)
                {
                    company[key] = Url.TrimEnd('/') + S(company[key]);
                }
            }
        }

        private void MapSignInProvider(WebApplication app)
        {
            JsonNode provider = Store.Data["sign-in-provider"];
            // The user signs in at the provider as its seeded user; the code goes to redirect_uri.
            app.MapGet("/tis/authorize", (HttpContext ctx) =>
            {
                var code = PortalStore.Token();
                lock (Store.Lock)
                {
                    _providerCodes[code] = Store.Find("users", "username", S(provider["username"]))["id"].GetValue<long>();
                }
                return Results.Redirect(ctx.Request.Query["redirect_uri"] + "?code=" + code);
            });
            app.MapPost("/tis/token", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                var client = ctx.Request.Headers.Authorization.ToString();
                var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(S(provider["client-id"]) + ":" + S(provider["client-secret"])));
                lock (Store.Lock)
                {
                    if (client != expected)
                    {
                        return Err(401, "invalid_client");
                    }
                    if (!_providerCodes.Remove(form["code"].ToString(), out var userId))
                    {
                        return Err(400, "invalid_grant");
                    }
                    var token = PortalStore.Token();
                    _providerTokens[token] = userId;
                    return Json(new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer" });
                }
            });
            app.MapGet("/tis/logout", () => Results.Content("<html><body>Signed out</body></html>", "text/html"));
            app.MapPost("/m_appbuilder/aat", Locked(this, (ctx, body) =>
            {
                var bearer = ctx.Request.Headers.Authorization.ToString();
                if (!bearer.StartsWith("Bearer ") || !_providerTokens.TryGetValue(bearer.Substring(7), out var userId))
                {
                    return Err(401, "NOT_AUTHENTICATED");
                }
                var session = Store.OpenSession(userId);
                SetSessionCookies(ctx, session);
                return Json(new JsonObject { ["token"] = PortalStore.Token(), ["user_id"] = userId, ["session_id"] = session.Id });
            }));
        }
    }
}
