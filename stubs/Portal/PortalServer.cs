// Stand-in for the device portal server, which can't be had here: the HTTP API the app calls, on 127.0.0.1 only.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Portal
{
    public sealed partial class PortalServer : IAsyncDisposable
    {
        // Leaves Ctrl+C and SIGTERM to the process that hosts the server.
        private sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private const string Users = "/m_usermanager/api/v1/users";
        private const string ControlData = "/m_controldata/api/v1";
        private const string Relations = "/m_clientdata/api/v2/relations";
        private const string Edge = "/edge-api";
        private const string CostCenters = "/api/controldata/cost-centers";
        private const string Contacts = "/api/controldata/contacts";

        private static readonly string[] PublicPaths =
        {
            "/m_usermanager/login", "/m_usermanager/api/v2/users/password_reset", "/api/v1/data", "/geocoding/",
            "/config/", "/reboot.cgi", "/status.tpl", "/api/ecosystem", "/api/ca-certificate", "/api/root-certificate",
            "/api/certificate-request", "/media/",
            "/tis/", "/m_appbuilder/aat"
        };

        private readonly WebApplication _app;

        public string Url { get; private set; }
        public PortalStore Store { get; }

        private PortalServer(WebApplication app, PortalStore store)
        {
            _app = app;
            Store = store;
        }

        /// <summary>
        /// A store given is served again (a portal that was stopped comes back with its data).
        /// </summary>
        public static async Task<PortalServer> StartAsync(int port = 0, string seedPath = null, PortalStore store = null)
        {
            seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(PortalServer).Assembly.Location), "seed.json");
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            var server = new PortalServer(app, store ?? new PortalStore(seedPath));
            server.Map(app);
            await app.StartAsync();
            server.Url = new Uri(app.Urls.First()).GetLeftPart(UriPartial.Authority) + "/";
            return server;
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static IResult Json(JsonNode node, int status = 200) =>
            Results.Text(node?.ToJsonString(Relaxed) ?? "null", "application/json", Encoding.UTF8, status);

        private static IResult Err(int status, string msg) => Json(new JsonObject { ["code"] = status, ["msg"] = msg }, status);

        private static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
        }

        private static string S(JsonNode node) => node?.ToString();

        private static long? L(JsonNode node) => node == null ? null : long.TryParse(node.ToString(), out var v) ? v : null;

        private static IEnumerable<string> Multi(HttpRequest request, string name) =>
            request.Query[name].SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries)).Select(v => v.Trim());

        private static int Int(HttpRequest request, string name, int fallback) =>
            int.TryParse(request.Query[name], out var v) ? v : fallback;

        private PortalStore.Session SessionOf(HttpContext ctx) => ctx.Items["session"] as PortalStore.Session;

        private void Map(WebApplication app)
        {
            app.UseStatusCodePages(async ctx =>
            {
                var status = ctx.HttpContext.Response.StatusCode;
                ctx.HttpContext.Response.ContentType = "application/json";
                await ctx.HttpContext.Response.WriteAsync(new JsonObject
                {
                    ["code"] = status,
                    ["msg"] = status == 404 ? "NOT_FOUND" : status == 405 ? "METHOD_NOT_ALLOWED" : "ERROR"
                }.ToJsonString());
            });
            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value ?? "/";
                if (path != "/" && !PublicPaths.Any(p => path.StartsWith(p, StringComparison.Ordinal)))
                {
                    string sid = ctx.Request.Cookies["sessionid"];
                    if (string.IsNullOrEmpty(sid))
                    {
                        sid = ctx.Request.Headers["X-Session-Id"];
                    }
                    PortalStore.Session session;
                    lock (Store.Lock)
                    {
                        Store.Sessions.TryGetValue(sid ?? "", out session);
                    }
                    if (session == null)
                    {
                        await Err(401, "NOT_AUTHENTICATED").ExecuteAsync(ctx);
                        return;
                    }
                    if (!HttpMethods.IsGet(ctx.Request.Method))
                    {
                        string csrf = ctx.Request.Headers["X-CSRFToken"];
                        if (string.IsNullOrEmpty(csrf))
                        {
                            csrf = ctx.Request.Cookies["csrftoken"];
                        }
                        if (csrf != session.CsrfToken)
                        {
                            await Err(403, "CSRF_FAILED").ExecuteAsync(ctx);
                            return;
                        }
                    }
                    ctx.Items["session"] = session;
                }
                try
                {
                    await next();
                }
                catch (JsonException)
                {
                    await Err(400, "INVALID_JSON").ExecuteAsync(ctx);
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is NullReferenceException || e is KeyNotFoundException)
                {
                    if (!ctx.Response.HasStarted)
                    {
                        await Err(400, "BAD_REQUEST").ExecuteAsync(ctx);
                    }
                }
            });

            MapSession(app);
            MapApps(app);
            MapDevices(app);
            MapClientData(app);
            MapData(app);
            MapReporting(app);
            MapCostCenters(app);
            MapOutside(app);
            MapCockpit(app);
            MapSignInProvider(app);
        }

        // Writes a handler that gets the parsed body and runs under the store lock.
        private static Delegate Locked(PortalServer s, Func<HttpContext, JsonNode, IResult> handler) =>
            async (HttpContext ctx) =>
            {
                var body = HttpMethods.IsGet(ctx.Request.Method) ? null : await Body(ctx.Request);
                lock (s.Store.Lock)
                {
                    return handler(ctx, body);
                }
            };

        /// <summary>
        /// The seed's company, or one of its other companies (all served by this portal).
        /// </summary>
        private JsonNode Company(string key)
        {
            return new[] { Store.Data["company"] }.Concat(Store.Data["other-companies"]?.AsArray() ?? new JsonArray()).FirstOrDefault(company => S(company["company-key"]) == key);
        }

        private void MapSession(WebApplication app)
        {
            app.MapPost("/", Locked(this, (ctx, body) =>
            {
                var company = Company(S(body["company-key"]))?.DeepClone();
                if (company == null)
                {
                    return Err(404, "UNKNOWN_COMPANY_KEY");
                }
                company["company-base-url"] = Url;
                ProviderUrls(company);
                return Json(new JsonObject { ["company-info"] = company });
            }));
            var login = Locked(this, (ctx, body) =>
            {
                var companyKey = S(body["company_key"]);
                var session = companyKey == null || Company(companyKey) != null
                    ? Store.Login(S(body["username"]), S(body["password"]))
                    : null;
                if (session == null)
                {
                    return Err(401, "LOGIN_FAILED");
                }
                SetSessionCookies(ctx, session);
                return Json(new JsonObject { ["user"] = session.UserId });
            });
            app.MapPost("/m_usermanager/login", login);
            app.MapPost("/m_usermanager/login/mobile", login);
            app.MapPost("/m_usermanager/logout", Locked(this, (ctx, body) =>
            {
                Store.Sessions.Remove(SessionOf(ctx).Id);
                return Json(new JsonObject());
            }));
            app.MapMethods(Users + "/{id:long}", new[] { "GET", "PUT" }, Locked(this, (ctx, body) =>
            {
                var id = long.Parse((string)ctx.Request.RouteValues["id"]);
                if (id != SessionOf(ctx).UserId)
                {
                    return Err(403, "FORBIDDEN");
                }
                var user = Store.User(id);
                if (body != null)
                {
                    foreach (var key in new[] { "username", "email", "default_language", "firstname", "lastname", "timezone", "mobile_phone_number", "profile_image" })
                    {
                        if (body[key] != null)
                        {
                            user[key] = body[key].DeepClone();
                        }
                    }
                    if (body["change_password"]?.GetValue<bool>() == true)
                    {
                        if (string.IsNullOrEmpty(S(body["password"])) || S(body["password"]) != S(body["password_repeat"]))
                        {
                            return Err(400, "PASSWORDS_DO_NOT_MATCH");
                        }
                        user["password"] = S(body["password"]);
                    }
                    if (body["verification_needed"] is JsonValue needed && (needed.TryGetValue(out bool flag) ? flag : needed.TryGetValue(out int number) && number != 0))
                    {
                        user["verification_status"] = "UNVERIFIED";
                    }
                }
                return Json(PortalStore.Public(user));
            }));
            app.MapPost(Users + "/email/verification", Locked(this, (ctx, body) =>
            {
                var user = Store.User(SessionOf(ctx).UserId);
                if (body["username"] != null && S(body["username"]) != S(user["username"]))
                {
                    return Err(403, "FORBIDDEN");
                }
                if (!string.IsNullOrEmpty(S(body["email"])))
                {
                    user["email"] = S(body["email"]);
                }
                user["verification_status"] = "PENDING";
                return Json(new JsonObject { ["username"] = S(user["username"]), ["email"] = S(user["email"]), ["verification_status"] = "PENDING" });
            }));
            app.MapPost("/m_usermanager/api/v2/users/password_reset", Locked(this, (ctx, body) =>
            {
                var user = Store.Find("users", "email", S(body["email"]));
                if (user == null)
                {
                    return Err(404, "UNKNOWN_EMAIL");
                }
                // The mail the portal would send: its text goes to the console.
                Console.Error.WriteLine("portal: mail to " + S(user["email"]) + ": password reset token " + Store.CreateResetToken(user["id"].GetValue<long>()));
                return Json(new JsonObject { ["data"] = "PASSWORD_RESET_MAIL_SENT" });
            }));
            app.MapPut("/m_usermanager/api/v2/users/password_reset", Locked(this, (ctx, body) =>
            {
                if (!Store.ResetTokens.TryGetValue(S(body["token"]) ?? "", out var userId))
                {
                    return Err(400, "INVALID_TOKEN");
                }
                var password = S(body["new-password"]);
                if (string.IsNullOrEmpty(password) || password != S(body["repeat-password"]))
                {
                    return Err(400, "PASSWORDS_DO_NOT_MATCH");
                }
                Store.User(userId)["password"] = password;
                Store.ResetTokens.Remove(S(body["token"]));
                return Json(new JsonObject { ["data"] = "PASSWORD_CHANGED" });
            }));
            app.MapGet("/m_portalmanager/api/v1/customer", Locked(this, (ctx, body) =>
                Json(new JsonObject { ["customer_uuid"] = S(Store.Data["customer_uuid"]) })));
        }

        private JsonObject App(HttpContext ctx) => Store.Find("applications", "id", (string)ctx.Request.RouteValues["appId"]);

        private void MapApps(WebApplication app)
        {
            app.MapGet("/m_appbuilder/list-apps", Locked(this, (ctx, body) =>
            {
                var apps = new JsonArray();
                foreach (var a in Store.Arr("applications").OfType<JsonObject>())
                {
                    var copy = a.DeepClone().AsObject();
                    copy.Remove("ui");
                    apps.Add(copy);
                }
                return Json(new JsonObject { ["applications"] = apps, ["start-options"] = Store.Data["start-options"]?.DeepClone() });
            }));
            app.MapGet("/m_appbuilder/get-app/{appId}", Locked(this, (ctx, body) =>
            {
                if (App(ctx) is not JsonObject a)
                {
                    return Err(404, "UNKNOWN_APPLICATION");
                }
                var ui = a["ui"].DeepClone();
                // The background sender posts to this portal's form-data collector.
                if (ui["backgroundsender"] is JsonObject sender)
                {
                    sender["url"] = Url;
                }
                return Json(new JsonObject { ["ui"] = ui });
            }));
            app.MapGet("/m_appbuilder/get-app/version/{appId}", Locked(this, (ctx, body) =>
                App(ctx) is JsonObject a ? Json(new JsonObject { ["app-version"] = a["app-version"].DeepClone() }) : Err(404, "UNKNOWN_APPLICATION")));
            app.MapGet("/get-app/partial/{id}", Locked(this, (ctx, body) =>
                Store.Data["partials"]?[(string)ctx.Request.RouteValues["id"]] is JsonNode c
                    ? Json(new JsonObject { ["container"] = c.DeepClone() })
                    : Err(404, "UNKNOWN_PARTIAL")));
            app.MapPost("/m_appbuilder/register", Locked(this, (ctx, body) =>
            {
                if (string.IsNullOrEmpty(S(body["token"])))
                {
                    return Err(400, "TOKEN_MISSING");
                }
                body["user"] = SessionOf(ctx).UserId;
                Store.PushRegistrations.RemoveAll(r => S(r["token"]) == S(body["token"]));
                Store.PushRegistrations.Add(body);
                return Json(new JsonObject { ["token"] = S(body["token"]) });
            }));
        }

        private JsonObject Group(HttpContext ctx) => Store.Find("groups", "id", (string)ctx.Request.RouteValues["id"]);

        private JsonObject DeviceByAny(string key) =>
            Store.Find("devices", "id", key) ?? Store.Find("devices", "uuid", key) ?? Store.Find("devices", "name", key);

        // A background sender url without a port (":0") means this portal's own collector.
        private static JsonObject Detail(JsonObject d)
        {
            var copy = d.DeepClone().AsObject();
            foreach (var key in new[] { "feature_groups", "tcus", "groups" })
            {
                copy[key] ??= new JsonArray();
            }
            copy["interval"] ??= 1;
            return copy;
        }

        private static JsonArray GroupIds(JsonNode groups) =>
            new JsonArray((groups as JsonArray ?? new JsonArray()).Select(g => (JsonNode)(L(g is JsonObject o ? o["id"] : g) ?? 0)).ToArray());

        private void MapDevices(WebApplication app)
        {
            app.MapGet(ControlData + "/devicegroupsdevices", Locked(this, (ctx, body) => Json(Store.GroupsWithDevices())));
            app.MapGet(ControlData + "/devicegroups", Locked(this, (ctx, body) =>
                Json(new JsonArray(Store.Arr("groups").OfType<JsonObject>()
                    .Where(g => ctx.Request.Query.All(q => (S(g[q.Key]) ?? "null") == q.Value.ToString()))
                    .Select(g => (JsonNode)g.DeepClone()).ToArray()))));
            app.MapPost(ControlData + "/devicegroups", Locked(this, (ctx, body) =>
            {
                if (string.IsNullOrWhiteSpace(S(body["name"])))
                {
                    return Err(400, "NAME_REQUIRED");
                }
                var parent = L(body["parent_id"]);
                if (parent != null && Store.Find("groups", "id", parent.ToString()) == null)
                {
                    return Err(400, "UNKNOWN_PARENT");
                }
                var group = new JsonObject
                {
                    ["id"] = Store.NextId("groups"), ["uuid"] = Guid.NewGuid().ToString(), ["parent_id"] = parent,
                    ["name"] = S(body["name"]), ["description"] = S(body["description"]) ?? "", ["enabled"] = body["enabled"]?.GetValue<bool>() ?? true
                };
                Store.Arr("groups").Add(group);
                return Json(group.DeepClone(), 201);
            }));
            app.MapMethods(ControlData + "/devicegroups/{id}", new[] { "GET", "PUT", "DELETE" }, Locked(this, (ctx, body) =>
            {
                var group = Group(ctx);
                if (group == null)
                {
                    return Err(404, "UNKNOWN_DEVICE_GROUP");
                }
                if (HttpMethods.IsDelete(ctx.Request.Method))
                {
                    var id = group["id"].GetValue<long>();
                    if (Store.Arr("groups").OfType<JsonObject>().Any(g => L(g["parent_id"]) == id))
                    {
                        return Err(400, "DEVICE_GROUP_NOT_EMPTY");
                    }
                    Store.Arr("groups").Remove(group);
                    foreach (var d in Store.Arr("devices").OfType<JsonObject>())
                    {
                        d["groups"] = new JsonArray(d["groups"].AsArray().Where(g => g.GetValue<long>() != id).Select(g => (JsonNode)g.GetValue<long>()).ToArray());
                    }
                    return Json(new JsonObject { ["id"] = id });
                }
                foreach (var key in new[] { "name", "description", "enabled", "parent_id" })
                {
                    if (body?[key] != null)
                    {
                        group[key] = body[key].DeepClone();
                    }
                }
                return Json(group.DeepClone());
            }));
            app.MapGet(ControlData + "/devicegroups/{id}/complete-tree", Locked(this, (ctx, body) =>
                Group(ctx) is JsonObject g ? Json(Store.Tree(g)) : Err(404, "UNKNOWN_DEVICE_GROUP")));
            app.MapGet(ControlData + "/devicegroups/{id}/devices", Locked(this, (ctx, body) =>
                Group(ctx) is JsonObject g ? Json(Store.DevicesOf(g["id"].GetValue<long>())) : Err(404, "UNKNOWN_DEVICE_GROUP")));
            app.MapGet(ControlData + "/devices", Locked(this, (ctx, body) =>
            {
                string name = ctx.Request.Query["name"];
                return Json(new JsonArray(Store.Arr("devices").OfType<JsonObject>()
                    .Where(d => name == null || string.Equals(S(d["name"]), name, StringComparison.OrdinalIgnoreCase))
                    .Select(d => (JsonNode)PortalStore.DeviceDto(d)).ToArray()));
            }));
            app.MapMethods(ControlData + "/devices/{id}", new[] { "GET", "PUT" }, Locked(this, (ctx, body) =>
            {
                var device = Store.Find("devices", "id", (string)ctx.Request.RouteValues["id"]);
                if (device == null)
                {
                    return Err(404, "UNKNOWN_DEVICE");
                }
                if (body != null)
                {
                    foreach (var key in new[] { "name", "description", "enabled", "image", "interval", "feature_groups", "tcus" })
                    {
                        if (body[key] != null)
                        {
                            device[key] = body[key].DeepClone();
                        }
                    }
                    if (body["groups"] != null)
                    {
                        device["groups"] = GroupIds(body["groups"]);
                    }
                }
                return Json(Detail(device));
            }));
            app.MapPost(ControlData + "/tcudevice", Locked(this, (ctx, body) =>
            {
                var name = S(body["name"]);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Err(400, "NAME_REQUIRED");
                }
                if (Store.Find("devices", "name", name) != null)
                {
                    return Err(400, "DEVICE_NAME_EXISTS");
                }
                var onboardId = S(body["tcu_onboard_id"]);
                var tcu = Store.Find("tcus", "tcu_onboard_id", onboardId);
                if (tcu == null)
                {
                    tcu = new JsonObject
                    {
                        ["id"] = Store.NextId("tcus"), ["uuid"] = Guid.NewGuid().ToString(), ["name"] = name, ["tcu_id"] = onboardId,
                        ["tcu_onboard_id"] = onboardId, ["tcu_type_id"] = L(body["tcu_type_id"]) ?? 7, ["enabled"] = true,
                        ["mobile_number"] = "", ["description"] = ""
                    };
                    Store.Arr("tcus").Add(tcu);
                }
                var device = new JsonObject
                {
                    ["id"] = Store.NextId("devices"), ["uuid"] = Guid.NewGuid().ToString(), ["name"] = name, ["description"] = "",
                    ["enabled"] = body["enabled"]?.GetValue<bool>() ?? true, ["image"] = null, ["interval"] = L(body["interval"]) ?? 1,
                    ["groups"] = GroupIds(body["groups"]), ["tcus"] = new JsonArray(tcu["id"].GetValue<long>()),
                    ["feature_groups"] = body["feature_groups"]?.DeepClone() ?? new JsonArray()
                };
                Store.Arr("devices").Add(device);
                return Json(Detail(device), 201);
            }));
            app.MapPost(ControlData + "/devicereplacement/{old}/{new}", Locked(this, (ctx, body) =>
            {
                var old = DeviceByAny((string)ctx.Request.RouteValues["old"]);
                var replacement = DeviceByAny((string)ctx.Request.RouteValues["new"]);
                if (old == null || replacement == null || old == replacement)
                {
                    return Err(404, "UNKNOWN_DEVICE");
                }
                replacement["groups"] = old["groups"].DeepClone();
                replacement["enabled"] = true;
                old["groups"] = new JsonArray();
                old["enabled"] = false;
                return Json(new JsonObject { ["old"] = old["id"].DeepClone(), ["new"] = replacement["id"].DeepClone(), ["message"] = "DATA_SUCCESSFULLY_UPDATED" });
            }));
            app.MapGet(ControlData + "/tcus", Locked(this, (ctx, body) => Json(Store.Arr("tcus").DeepClone())));
        }

        private JsonObject Relation(HttpContext ctx)
        {
            var key = (string)ctx.Request.RouteValues["rel"];
            return Store.Find("relations", "id", key) ?? Store.Find("relations", "identifier", key) ?? Store.Find("relations", "name", key);
        }

        private static JsonObject RelationInfo(JsonObject r) =>
            new JsonObject { ["id"] = r["id"].DeepClone(), ["identifier"] = r["identifier"].DeepClone(), ["name"] = r["name"].DeepClone() };

        private static List<JsonObject> Fields(JsonObject r) =>
            r["fields"].AsArray().OfType<JsonObject>().OrderBy(f => f["position"].GetValue<int>()).ToList();

        private static JsonObject Field(JsonObject r, JsonObject f) => new JsonObject
        {
            ["id"] = f["id"].DeepClone(), ["relation_id"] = r["id"].DeepClone(), ["name"] = f["name"].DeepClone(), ["position"] = f["position"].DeepClone()
        };

        private void MapClientData(WebApplication app)
        {
            app.MapGet(Relations, Locked(this, (ctx, body) =>
                Json(new JsonArray(Store.Arr("relations").OfType<JsonObject>()
                    .Where(r => ctx.Request.Query.All(q => !new[] { "name", "identifier", "id" }.Contains(q.Key) || S(r[q.Key]) == q.Value.ToString()))
                    .Select(r => (JsonNode)RelationInfo(r)).ToArray()))));
            app.MapPost(Relations, Locked(this, (ctx, body) =>
            {
                if (string.IsNullOrWhiteSpace(S(body["name"])))
                {
                    return Err(400, "NAME_REQUIRED");
                }
                var r = new JsonObject
                {
                    ["id"] = Store.NextId("relations"), ["identifier"] = Guid.NewGuid().ToString(), ["name"] = S(body["name"]),
                    ["fields"] = new JsonArray(), ["rows"] = new JsonArray()
                };
                Store.Arr("relations").Add(r);
                return Json(RelationInfo(r), 201);
            }));
            app.MapMethods(Relations + "/{rel}", new[] { "GET", "DELETE" }, Locked(this, (ctx, body) =>
            {
                var r = Relation(ctx);
                if (r == null)
                {
                    return Err(404, "UNKNOWN_RELATION");
                }
                if (HttpMethods.IsDelete(ctx.Request.Method))
                {
                    Store.Arr("relations").Remove(r);
                    return Deleted();
                }
                return Json(RelationInfo(r));
            }));
            app.MapGet(Relations + "/{rel}/data", Locked(this, (ctx, body) =>
            {
                var r = Relation(ctx);
                if (r == null)
                {
                    return Err(404, "UNKNOWN_RELATION");
                }
                var fields = Fields(r);
                // A row is keyed by field index (the field's "key" in meta), the row id last.
                var rows = r["rows"].AsArray().OfType<JsonObject>().Select(row =>
                {
                    var values = row["row_data"].AsArray();
                    var dict = new JsonObject();
                    for (int i = 0; i < fields.Count; i++)
                    {
                        dict[i.ToString()] = i < values.Count ? S(values[i]) : null;
                    }
                    dict[fields.Count.ToString()] = row["id"].ToString();
                    return dict;
                }).Where(d => ctx.Request.Query.All(q => fields.FindIndex(f => S(f["name"]) == q.Key) is int i && (i < 0 || S(d[i.ToString()]) == q.Value.ToString()))).ToList();
                int limit = Math.Max(1, Int(ctx.Request, "limit", 50)), page = Math.Max(1, Int(ctx.Request, "page", 1));
                int pages = Math.Max(1, (rows.Count + limit - 1) / limit);
                var path = ctx.Request.Path.Value;
                return Json(new JsonObject
                {
                    ["paging"] = new JsonObject
                    {
                        ["next"] = page < pages ? $"{path}?limit={limit}&page={page + 1}" : null,
                        ["prev"] = page > 1 ? $"{path}?limit={limit}&page={page - 1}" : null
                    },
                    ["meta"] = new JsonObject
                    {
                        ["limit"] = limit, ["page-number"] = page, ["count"] = rows.Count, ["number-of-pages"] = pages,
                        ["fields"] = new JsonArray(fields.Select((f, i) => (JsonNode)new JsonObject { ["key"] = i, ["label"] = S(f["label"] ?? f["name"]) })
                            .Append(new JsonObject { ["key"] = fields.Count, ["label"] = "id" }).ToArray())
                    },
                    ["results"] = new JsonArray(rows.Skip((page - 1) * limit).Take(limit).Select(d => (JsonNode)d).ToArray()),
                    ["data"] = S(r["name"])
                });
            }));
            app.MapMethods(Relations + "/{rel}/fields", new[] { "GET", "POST" }, Locked(this, (ctx, body) =>
            {
                var r = Relation(ctx);
                if (r == null)
                {
                    return Err(404, "UNKNOWN_RELATION");
                }
                if (HttpMethods.IsGet(ctx.Request.Method))
                {
                    return Json(new JsonArray(Fields(r).Select(f => (JsonNode)Field(r, f)).ToArray()));
                }
                if (string.IsNullOrWhiteSpace(S(body["name"])) || Fields(r).Any(f => S(f["name"]) == S(body["name"])))
                {
                    return Err(400, "INVALID_FIELD_NAME");
                }
                var field = new JsonObject
                {
                    ["id"] = Store.Arr("relations").OfType<JsonObject>().SelectMany(x => x["fields"].AsArray()).Select(f => f["id"].GetValue<long>()).DefaultIfEmpty(0).Max() + 1,
                    ["name"] = S(body["name"]), ["position"] = Fields(r).Count
                };
                r["fields"].AsArray().Add(field);
                foreach (var row in r["rows"].AsArray())
                {
                    row["row_data"].AsArray().Add("");
                }
                return Json(Field(r, field), 201);
            }));
            app.MapMethods(Relations + "/{rel}/rows", new[] { "GET", "POST" }, Locked(this, (ctx, body) =>
            {
                var r = Relation(ctx);
                if (r == null)
                {
                    return Err(404, "UNKNOWN_RELATION");
                }
                if (HttpMethods.IsGet(ctx.Request.Method))
                {
                    return Json(r["rows"].DeepClone());
                }
                var row = new JsonObject
                {
                    ["id"] = Store.Arr("relations").OfType<JsonObject>().SelectMany(x => x["rows"].AsArray()).Select(x => x["id"].GetValue<long>()).DefaultIfEmpty(0).Max() + 1,
                    ["row_data"] = RowData(r, body["row_data"])
                };
                r["rows"].AsArray().Add(row);
                return Json(row.DeepClone(), 201);
            }));
            app.MapMethods(Relations + "/{rel}/rows/{rowId}", new[] { "GET", "PUT", "DELETE" }, Locked(this, (ctx, body) =>
            {
                var r = Relation(ctx);
                var row = r?["rows"].AsArray().OfType<JsonObject>().FirstOrDefault(x => x["id"].ToString() == (string)ctx.Request.RouteValues["rowId"]);
                if (row == null)
                {
                    return Err(404, "UNKNOWN_ROW");
                }
                if (HttpMethods.IsDelete(ctx.Request.Method))
                {
                    r["rows"].AsArray().Remove(row);
                    return Deleted();
                }
                else if (HttpMethods.IsPut(ctx.Request.Method))
                {
                    row["row_data"] = RowData(r, body["row_data"]);
                }
                return Json(row.DeepClone());
            }));
        }

        private static void SetSessionCookies(HttpContext ctx, PortalStore.Session session)
        {
            ctx.Response.Cookies.Append("sessionid", session.Id, new CookieOptions { Path = "/", HttpOnly = true });
            ctx.Response.Cookies.Append("csrftoken", session.CsrfToken, new CookieOptions { Path = "/" });
        }

        // The client-data API answers a delete with the code 204 in the body.
        private static IResult Deleted() => Json(new JsonObject { ["code"] = 204, ["msg"] = "DELETED" });

        // Row data comes as a list in field order or as a field-name map; stored as a list of strings.
        private static JsonArray RowData(JsonObject r, JsonNode data)
        {
            var fields = Fields(r);
            var values = fields.Select((f, i) => data is JsonArray a ? (i < a.Count ? S(a[i]) : "") : S(data?[S(f["name"])]) ?? "").ToList();
            return new JsonArray(values.Select(v => (JsonNode)v).ToArray());
        }

        private JsonObject Datasource(string key) =>
            Store.Find("datasources", "id", key) ?? Store.Find("datasources", "uuid", key)
            ?? (Store.SseRegistrations.TryGetValue(key, out var reg) ? Store.Find("datasources", "uuid", S(reg["datasourceUid"])) : null);

        private IEnumerable<(string Device, string Feature, long Ts, JsonNode Value)> Samples(JsonObject ds) =>
            ds["series"].AsObject().SelectMany(dev => dev.Value.AsObject().SelectMany(f => f.Value.AsArray()
                .Select(s => (dev.Key, f.Key, s[0].GetValue<long>(), s[1]))));

        private void MapData(WebApplication app)
        {
            // Simple data callbacks: GET answers the stored object, POST/PUT update it.
            app.MapMethods("/m_appbuilder/data/{key}", new[] { "GET", "POST", "PUT" }, Locked(this, (ctx, body) =>
            {
                var values = Store.Data["values"].AsObject();
                var key = (string)ctx.Request.RouteValues["key"];
                if (!values.ContainsKey(key))
                {
                    if (body == null)
                    {
                        return Err(404, "UNKNOWN_DATA");
                    }
                    values[key] = new JsonObject();
                }
                var entry = values[key].AsObject();
                foreach (var p in (body as JsonObject ?? new JsonObject()).ToList())
                {
                    if (p.Key == "value")
                    {
                        entry["data"] = p.Value?.DeepClone();
                    }
                    else if (p.Key != "id" && p.Key != "relation_row_id" && p.Key != "field_id")
                    {
                        entry[p.Key] = p.Value?.DeepClone();
                    }
                }
                return Json(entry.DeepClone());
            }));
            app.MapPost("/m_appbuilder/map/{key}", Locked(this, (ctx, body) =>
            {
                var map = Store.Data["maps"]?[(string)ctx.Request.RouteValues["key"]];
                if (map == null)
                {
                    return Err(404, "UNKNOWN_MAP");
                }
                var ids = (body["pois"] as JsonArray ?? new JsonArray()).Select(S).ToHashSet();
                return Json(new JsonObject
                {
                    ["pois"] = new JsonArray(map["pois"].AsArray().Where(p => ids.Count == 0 || ids.Contains(S(p["id"]))).Select(p => p.DeepClone()).ToArray()),
                    ["routes"] = map["routes"]?.DeepClone() ?? new JsonArray()
                });
            }));
            app.MapPost("/m_appbuilder/upload", async (HttpContext ctx) =>
            {
                var file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault() : null;
                using var ms = new MemoryStream();
                await (file?.OpenReadStream() ?? ctx.Request.Body).CopyToAsync(ms);
                var name = PortalStore.Token() + Path.GetExtension(file?.FileName ?? ".bin");
                lock (Store.Lock)
                {
                    Store.Uploads[name] = ms.ToArray();
                }
                return Json(new JsonObject { ["url"] = Url + "media/" + name });
            });
            app.MapGet("/media/{name}", (string name) =>
            {
                lock (Store.Lock)
                {
                    return Store.Uploads.TryGetValue(name, out var bytes) ? (IResult)Results.Bytes(bytes, "application/octet-stream") : Err(404, "NOT_FOUND");
                }
            });
            app.MapGet("/m_candystore/datasource/{id}/data", Locked(this, (ctx, body) =>
            {
                var ds = Datasource((string)ctx.Request.RouteValues["id"]);
                if (ds == null)
                {
                    return Err(404, "UNKNOWN_DATASOURCE");
                }
                long start = long.TryParse(ctx.Request.Query["start"], out var s) ? s : 0;
                long end = long.TryParse(ctx.Request.Query["end"], out var e) ? e : long.MaxValue;
                var devices = Multi(ctx.Request, "devices").ToHashSet();
                var features = Multi(ctx.Request, "features").ToHashSet();
                int limit = Int(ctx.Request, "limit", int.MaxValue), offset = Int(ctx.Request, "offset", 0);
                bool byDevice = string.Equals(ctx.Request.Query["limit_by_device"], "true", StringComparison.OrdinalIgnoreCase);
                var dbIds = Store.Arr("devices").OfType<JsonObject>().ToDictionary(d => S(d["uuid"]), d => S(d["id"]));
                var selected = Samples(ds)
                    .Where(x => dbIds.ContainsKey(x.Device) && (devices.Count == 0 || devices.Contains(dbIds[x.Device])))
                    .Where(x => (features.Count == 0 || features.Contains(x.Feature)) && x.Ts >= start && x.Ts <= end)
                    .OrderByDescending(x => x.Ts).ToList();
                // Limit and offset count timestamps (rows), per device when limit_by_device is set.
                var kept = selected.GroupBy(x => byDevice ? x.Device : "")
                    .SelectMany(g => g.GroupBy(x => x.Ts).Skip(offset).Take(limit).SelectMany(t => t));
                var p = new JsonObject();
                // The data source's time feature holds no samples: it answers each row's time.
                string time = features.Contains(S(ds["time-feature"])) ? S(ds["time-feature"]) : null;
                foreach (var x in kept.OrderBy(x => x.Ts))
                {
                    var dev = (p[dbIds[x.Device]] ??= new JsonObject()).AsObject();
                    var feat = (dev[x.Feature] ??= new JsonObject()).AsObject();
                    feat[x.Ts.ToString()] = x.Value is JsonArray ? x.Value.DeepClone() : S(x.Value);
                    if (time != null)
                    {
                        ((dev[time] ??= new JsonObject()).AsObject())[x.Ts.ToString()] = DateTimeOffset.FromUnixTimeSeconds(x.Ts).UtcDateTime.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                return Json(new JsonObject
                {
                    ["ft"] = start.ToString(), ["tt"] = end == long.MaxValue ? Store.NowSeconds.ToString() : end.ToString(),
                    ["ds"] = S(ds["id"]), ["p"] = p, ["st"] = ds["tags"]?.DeepClone() ?? new JsonObject()
                });
            }));
            app.MapGet("/m_webgrep/api/v1/search", Locked(this, (ctx, body) =>
            {
                string tcu = ctx.Request.Query["tcus"];
                long from = DateTime.TryParse(ctx.Request.Query["ft"], out var f) ? new DateTimeOffset(f, TimeSpan.Zero).ToUnixTimeSeconds() : 0;
                long to = DateTime.TryParse(ctx.Request.Query["ut"], out var u) ? new DateTimeOffset(u, TimeSpan.Zero).ToUnixTimeSeconds() : long.MaxValue;
                var rows = Store.Arr("logs").OfType<JsonObject>()
                    .Where(l => (string.IsNullOrEmpty(tcu) || S(l["tcu_id"]) == tcu) && L(l["time"]) >= from && L(l["time"]) <= to)
                    .OrderByDescending(l => L(l["time"]))
                    .Select(l => (JsonNode)new JsonArray(DateTimeOffset.FromUnixTimeSeconds(L(l["time"]).Value).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        S(l["tcu_id"]), S(l["device"]), S(l["source"]), l["features"].DeepClone()));
                return Json(new JsonObject
                {
                    ["columns"] = new JsonArray("time", "tcu_id", "device", "source", "features"),
                    ["rows"] = new JsonArray(rows.ToArray())
                });
            }));
        }

        private static bool Match(JsonNode condition, JsonObject row)
        {
            var column = S(condition["columnName"]);
            var value = condition["value"];
            var cell = S(row[column]);
            switch (S(condition["conditionOperation"]))
            {
                case "IN":
                    return (value as JsonArray ?? new JsonArray()).Any(v => S(v) == cell);
                case "EQUALS":
                    return S(value) == cell;
                case "GREATER_EQUALS":
                    return double.TryParse(cell, out var a) && a >= double.Parse(S(value));
                case "LESS_EQUALS":
                    return double.TryParse(cell, out var b) && b <= double.Parse(S(value));
                case "IS_NOT_NULL":
                    return cell != null;
                default:
                    return true;
            }
        }

        // A trip or trip-point query: conditions, ordering, max count, paging and selected columns.
        private IResult TableQuery(JsonArray table, JsonNode body, string columnsKey)
        {
            var conditions = (body["conditionPlaceholders"] as JsonArray ?? new JsonArray())
                .SelectMany(p => new[] { "dimensionConditions", "multiDimensionConditions", "timestampConditions" }
                    .SelectMany(k => p["conditionsHolder"]?[k] as JsonArray ?? new JsonArray())).ToList();
            IEnumerable<JsonObject> rows = table.OfType<JsonObject>().Where(r => conditions.All(c => Match(c, r)));
            foreach (var order in (body["orderingFilters"] as JsonArray ?? new JsonArray()).Reverse())
            {
                var col = S(order["columnName"]);
                Func<JsonObject, double> key = r => double.TryParse(S(r[col]), out var v) ? v : 0;
                rows = S(order["orderingFilterType"]) == "DESC" ? rows.OrderByDescending(key) : rows.OrderBy(key);
            }
            var list = rows.ToList();
            long max = L(body["maxResultCount"]?["maxCount"]) is long m && m > 0 ? m : long.MaxValue;
            var total = list.Count;
            var capped = list.Take((int)Math.Min(max, int.MaxValue)).ToList();
            long page = L(body["pagingRequestParams"]?["page"]) ?? 1, perPage = L(body["pagingRequestParams"]?["resultsPerPage"]) ?? capped.Count;
            perPage = Math.Max(1, perPage);
            var columns = (body[columnsKey] as JsonArray ?? new JsonArray()).Select(c => S(c["columnName"])).ToList();
            if (columns.Count == 0)
            {
                columns = table.OfType<JsonObject>().SelectMany(r => r.Select(p => p.Key)).Distinct().ToList();
            }
            var types = new JsonObject();
            foreach (var c in columns)
            {
                types[c] = c.EndsWith("_ts") ? "TIMESTAMP" : table.OfType<JsonObject>().Select(r => r[c]).FirstOrDefault(v => v != null) is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? "DECIMAL" : "TEXT";
            }
            var items = capped.Skip((int)((Math.Max(1, page) - 1) * perPage)).Take((int)perPage)
                .Select(r => (JsonNode)new JsonObject
                {
                    ["resValues"] = new JsonObject(columns.Select(c => new KeyValuePair<string, JsonNode>(c, S(r[c]))))
                });
            return Json(new JsonObject
            {
                ["results"] = new JsonObject { ["resultItemValuesList"] = new JsonArray(items.ToArray()), ["resultItemTypes"] = new JsonObject { ["resTypes"] = types } },
                ["resultCountInfo"] = new JsonObject
                {
                    ["totalResultCount"] = Math.Min(total, max), ["maxResultCount"] = max == long.MaxValue ? total : max,
                    ["maxResultCountType"] = S(body["maxResultCount"]?["resultCountType"]), ["wasMoreResultsThanMax"] = total > max
                }
            });
        }

        private JsonObject DatasourceDefinition(JsonObject ds) => new JsonObject
        {
            ["datasourceName"] = S(ds["name"]), ["datasource-uuid"] = S(ds["uuid"]), ["deviceGroupsToInclude"] = ds["groups"]?.DeepClone() ?? new JsonArray(),
            ["featureIdsToInclude"] = new JsonArray(ds["features"].AsArray().Select(f => (JsonNode)L(f["id"])).ToArray())
        };

        private void MapReporting(WebApplication app)
        {
            app.MapPost(Edge + "/lfv-reader-data-api/register-featuretracking-request-sse", Locked(this, (ctx, body) =>
            {
                if (Datasource(S(body["datasourceUid"])) == null)
                {
                    return Err(404, "UNKNOWN_DATASOURCE");
                }
                var id = Guid.NewGuid().ToString();
                Store.SseRegistrations[id] = body.AsObject();
                return Json(new JsonObject { ["datasource-uuid"] = id });
            }));
            app.MapGet(Edge + "/lfv-reader-config-api/datasource/{ds}", Locked(this, (ctx, body) =>
                Datasource((string)ctx.Request.RouteValues["ds"]) is JsonObject ds ? Json(DatasourceDefinition(ds)) : Err(404, "UNKNOWN_DATASOURCE")));
            app.MapGet(Edge + "/lfv-reader-data-api/track-features-sse/{ds}", async (HttpContext ctx, string ds) =>
            {
                List<string> lines;
                lock (Store.Lock)
                {
                    var source = Datasource(ds);
                    if (source == null)
                    {
                        return Err(404, "UNKNOWN_DATASOURCE");
                    }
                    Store.SseRegistrations.TryGetValue(ds, out var reg);
                    var devices = (reg?["deviceUids"] as JsonArray)?.Select(S).ToHashSet();
                    var features = (reg?["featureIds"] as JsonArray)?.Select(S).ToHashSet();
                    lines = Samples(source)
                        .Where(x => (devices == null || devices.Count == 0 || devices.Contains(x.Device)) && (features == null || features.Count == 0 || features.Contains(x.Feature)))
                        .GroupBy(x => x.Ts).OrderBy(g => g.Key)
                        .Select(g => new JsonObject
                        {
                            ["deviceUidFeatureIdUnixTsFeatureValueMap"] = new JsonObject(g.GroupBy(x => x.Device).Select(d => new KeyValuePair<string, JsonNode>(d.Key,
                                new JsonArray(d.Select(x => (JsonNode)new JsonObject
                                {
                                    ["featureId"] = int.Parse(x.Feature), ["unixTs"] = x.Ts * 1000, ["featureValue"] = x.Value?.DeepClone()
                                }).ToArray()))))
                        }.ToJsonString()).ToList();
                }
                ctx.Response.ContentType = "text/event-stream";
                ctx.Response.Headers.CacheControl = "no-cache";
                foreach (var line in lines)
                {
                    await ctx.Response.WriteAsync("data: " + line + "\n\n");
                    await ctx.Response.Body.FlushAsync();
                }
                return Results.Empty;
            });
            app.MapPost(Edge + "/timeseries-reader-api/read_ts_data_paginated_non_agg/{ds}", Locked(this, (ctx, body) =>
            {
                var ds = Datasource((string)ctx.Request.RouteValues["ds"]);
                if (ds == null)
                {
                    return Err(404, "UNKNOWN_DATASOURCE");
                }
                var p = body["requestParams"];
                var devices = (p?["deviceUids"] as JsonArray ?? new JsonArray()).Select(S).ToHashSet();
                var measures = (p?["measureNames"] as JsonArray ?? new JsonArray()).Select(S).ToList();
                var known = ds["features"].AsArray().Select(f => S(f["id"])).ToHashSet();
                long start = L(p?["startUnixTsMs"]) ?? 0, end = L(p?["endUnixTsMs"]) is long e && e > 0 ? e : long.MaxValue;
                var names = Store.Arr("devices").OfType<JsonObject>().ToDictionary(d => S(d["uuid"]), d => S(d["name"]));
                var rows = Samples(ds)
                    .Where(x => (devices.Count == 0 || devices.Contains(x.Device)) && measures.Contains(x.Feature) && x.Ts * 1000 >= start && x.Ts * 1000 <= end)
                    .GroupBy(x => (x.Device, x.Ts)).OrderBy(g => g.Key.Ts).ThenBy(g => g.Key.Device)
                    .Select(g =>
                    {
                        var row = new JsonObject { ["deviceUid"] = g.Key.Device, ["timestamp"] = (g.Key.Ts * 1000).ToString(), ["device-name"] = names.GetValueOrDefault(g.Key.Device) };
                        foreach (var m in measures.Where(known.Contains))
                        {
                            row[m] = S(g.FirstOrDefault(x => x.Feature == m).Value);
                        }
                        return row;
                    }).ToList();
                int page = Math.Max(1, (int)(L(body["page"]) ?? 1)), size = Math.Max(1, (int)(L(body["pageSize"]) ?? 100));
                var types = new JsonObject { ["deviceUid"] = "STRING", ["timestamp"] = "TIMESTAMP" };
                foreach (var f in ds["features"].AsArray().Where(f => measures.Contains(S(f["id"]))))
                {
                    types[S(f["id"])] = S(f["type"]) ?? "DECIMAL";
                }
                return Json(new JsonObject
                {
                    ["basedOnStaleConfiguration"] = false, ["evictedFeatureNames"] = new JsonArray(measures.Where(m => !known.Contains(m)).Select(m => (JsonNode)m).ToArray()),
                    ["maxResultCount"] = rows.Count, ["page"] = page, ["resultsPerPage"] = size, ["totalResultCount"] = rows.Count,
                    ["wasMoreResultsThanMax"] = false, ["resTypes"] = types,
                    ["resValues"] = new JsonArray(rows.Skip((page - 1) * size).Take(size).Select(r => (JsonNode)r).ToArray())
                });
            }));
            app.MapPost(Edge + "/device-data-reader-api/read-paginated/{ds}", Locked(this, (ctx, body) =>
            {
                if (Datasource((string)ctx.Request.RouteValues["ds"]) == null)
                {
                    return Err(404, "UNKNOWN_DATASOURCE");
                }
                var p = body["requestParams"];
                var devices = (p?["deviceUids"] as JsonArray ?? new JsonArray()).Select(S).ToHashSet();
                var columns = (p?["columnNames"] as JsonArray ?? new JsonArray()).Select(S).ToList();
                long start = L(p?["startUnixTsMs"]) ?? 0, end = L(p?["endUnixTsMs"]) is long e && e > 0 ? e : long.MaxValue;
                IEnumerable<JsonObject> rows = Store.Arr("device-data").OfType<JsonObject>()
                    .Where(r => (devices.Count == 0 || devices.Contains(S(r["deviceUid"]))) && L(r["timestamp"]) >= start && L(r["timestamp"]) <= end);
                foreach (var order in (p?["sortOrder"] as JsonArray ?? new JsonArray()).Reverse())
                {
                    var col = S(order["column"]);
                    rows = S(order["order"])?.ToUpperInvariant() == "DESC" ? rows.OrderByDescending(r => S(r[col])) : rows.OrderBy(r => S(r[col]));
                }
                var list = rows.ToList();
                if (columns.Count == 0)
                {
                    columns = list.SelectMany(r => r.Select(x => x.Key)).Distinct().ToList();
                }
                var known = Store.Arr("device-data").OfType<JsonObject>().SelectMany(r => r.Select(x => x.Key)).ToHashSet();
                int page = Math.Max(1, (int)(L(body["page"]) ?? 1)), size = Math.Max(1, (int)(L(body["pageSize"]) ?? 100));
                return Json(new JsonObject
                {
                    ["page"] = page, ["rowsPerPage"] = size, ["resultSize"] = list.Count,
                    ["result"] = new JsonObject
                    {
                        ["rowsList"] = new JsonArray(list.Skip((page - 1) * size).Take(size).Select(r => (JsonNode)new JsonArray(columns.Where(known.Contains)
                            .Select(c => (JsonNode)new JsonObject { ["columnName"] = c, ["columnSource"] = "DEVICE_DATA", ["value"] = S(r[c]) }).ToArray())).ToArray()),
                        ["wasMoreResultsThanMax"] = false, ["basedOnStaleConfiguration"] = false,
                        ["evictedColumnNames"] = new JsonArray(columns.Where(c => !known.Contains(c)).Select(c => (JsonNode)c).ToArray())
                    }
                });
            }));
            app.MapPost(Edge + "/trip-reader-api/tripagg/{ds}/filter", Locked(this, (ctx, body) =>
                Datasource((string)ctx.Request.RouteValues["ds"]) == null ? Err(404, "UNKNOWN_DATASOURCE") : TableQuery(Store.Arr("trips"), body, "tripPropertiesToSelect")));
            app.MapPost(Edge + "/trip-reader-api/trip/{ds}/filter", Locked(this, (ctx, body) =>
                Datasource((string)ctx.Request.RouteValues["ds"]) == null ? Err(404, "UNKNOWN_DATASOURCE") : TableQuery(Store.Arr("trip-points"), body, "columnsForSelect")));
            app.MapPost(Edge + "/lfv-reader-data-api/lastfeaturevalues/{ds}", Locked(this, (ctx, body) =>
            {
                var ds = Datasource((string)ctx.Request.RouteValues["ds"]);
                if (ds == null)
                {
                    return Err(404, "UNKNOWN_DATASOURCE");
                }
                var devices = (body["deviceUids"] as JsonArray ?? new JsonArray()).Select(S).ToHashSet();
                var features = (body["featureIds"] as JsonArray ?? new JsonArray()).Select(S).ToHashSet();
                return Json(new JsonArray(Samples(ds)
                    .Where(x => (devices.Count == 0 || devices.Contains(x.Device)) && (features.Count == 0 || features.Contains(x.Feature)))
                    .GroupBy(x => (x.Device, x.Feature)).Select(g => g.OrderByDescending(x => x.Ts).First())
                    .Select(x => (JsonNode)new JsonObject
                    {
                        ["deviceUid"] = x.Device, ["featureId"] = int.Parse(x.Feature), ["unixTsMs"] = x.Ts * 1000, ["unixTsUs"] = x.Ts * 1000000, ["value"] = S(x.Value)
                    }).ToArray()));
            }));
            app.MapPost(Edge + "/device-status-api/device-status/get", Locked(this, (ctx, body) =>
                Json(new JsonArray((body["deviceUids"] as JsonArray ?? new JsonArray()).Select(S)
                    .Select(u => Store.Find("devices", "uuid", u)).Where(d => d != null)
                    .Select(d => (JsonNode)new JsonObject { ["deviceUid"] = S(d["uuid"]), ["status"] = S(d["status"]) ?? "OK", ["connectivity"] = S(d["connectivity"]) ?? "ONLINE" }).ToArray()))));
        }

        private JsonObject CostCenter(JsonObject c) => new JsonObject
        {
            ["id"] = c["id"].DeepClone(), ["name"] = c["name"].DeepClone(), ["description"] = c["description"].DeepClone(),
            ["contacts"] = new JsonArray(c["contacts"].AsArray().Select(id => Store.Find("contacts", "id", S(id))).Where(x => x != null)
                .Select(x => (JsonNode)new JsonObject { ["contact_id"] = x["id"].DeepClone(), ["contact_name"] = x["name"].DeepClone() }).ToArray())
        };

        private void MapCostCenters(WebApplication app)
        {
            app.MapGet("/api/assets/v1/assets/{uuid}", Locked(this, (ctx, body) =>
                Store.Find("assets", "device_uuid", (string)ctx.Request.RouteValues["uuid"]) is JsonObject a ? Json(a.DeepClone()) : Err(404, "UNKNOWN_ASSET")));
            app.MapGet(CostCenters + "/assets/{assetId}", Locked(this, (ctx, body) =>
                Json(new JsonArray(Store.Arr("cost-centers").OfType<JsonObject>()
                    .Where(c => c["assets"].AsArray().Any(a => S(a) == (string)ctx.Request.RouteValues["assetId"]))
                    .Select(c => (JsonNode)CostCenter(c)).ToArray()))));
            app.MapGet(CostCenters, Locked(this, (ctx, body) =>
            {
                var all = new JsonArray(Store.Arr("cost-centers").OfType<JsonObject>().Select(c => (JsonNode)CostCenter(c)).ToArray());
                return ctx.Request.Query.ContainsKey("no_page") ? Json(all) : Json(new JsonObject { ["count"] = all.Count, ["results"] = all });
            }));
            app.MapMethods(CostCenters + "/{id}", new[] { "GET", "PUT" }, Locked(this, (ctx, body) =>
            {
                var c = Store.Find("cost-centers", "id", (string)ctx.Request.RouteValues["id"]);
                if (c == null)
                {
                    return Err(404, "UNKNOWN_COST_CENTER");
                }
                if (body != null)
                {
                    if (body["contacts"] is JsonArray ids && ids.Any(i => Store.Find("contacts", "id", S(i)) == null))
                    {
                        return Err(400, "UNKNOWN_CONTACT");
                    }
                    foreach (var key in new[] { "name", "description", "contacts" })
                    {
                        if (body[key] != null)
                        {
                            c[key] = body[key].DeepClone();
                        }
                    }
                }
                return Json(CostCenter(c));
            }));
            app.MapGet(Contacts, Locked(this, (ctx, body) =>
            {
                const int size = 10;
                var page = Math.Max(1, Int(ctx.Request, "page", 1));
                var all = Store.Arr("contacts").OfType<JsonObject>().ToList();
                var path = ctx.Request.Path.Value;
                return Json(new JsonObject
                {
                    ["count"] = all.Count,
                    ["next"] = page * size < all.Count ? $"{path}?page={page + 1}" : null,
                    ["previous"] = page > 1 ? $"{path}?page={page - 1}" : null,
                    ["results"] = new JsonArray(all.Skip((page - 1) * size).Take(size)
                        .Select(c => (JsonNode)new JsonObject { ["id"] = c["id"].DeepClone(), ["name"] = c["name"].DeepClone() }).ToArray())
                });
            }));
            app.MapPost(Contacts, Locked(this, (ctx, body) =>
            {
                if (string.IsNullOrWhiteSpace(S(body["name"])))
                {
                    return Err(400, "NAME_REQUIRED");
                }
                var c = new JsonObject
                {
                    ["id"] = Store.NextId("contacts"), ["name"] = S(body["name"]), ["email"] = S(body["email"]) ?? "", ["mobilephone_number"] = S(body["mobilephone_number"]) ?? ""
                };
                Store.Arr("contacts").Add(c);
                return Json(c.DeepClone(), 201);
            }));
            app.MapMethods(Contacts + "/{id}", new[] { "GET", "PUT", "DELETE" }, Locked(this, (ctx, body) =>
            {
                var c = Store.Find("contacts", "id", (string)ctx.Request.RouteValues["id"]);
                if (c == null)
                {
                    return Err(404, "UNKNOWN_CONTACT");
                }
                if (HttpMethods.IsDelete(ctx.Request.Method))
                {
                    Store.Arr("contacts").Remove(c);
                    foreach (var cc in Store.Arr("cost-centers"))
                    {
                        cc["contacts"] = new JsonArray(cc["contacts"].AsArray().Where(i => S(i) != S(c["id"])).Select(i => (JsonNode)L(i)).ToArray());
                    }
                }
                else if (body != null)
                {
                    foreach (var key in new[] { "name", "email", "mobilephone_number" })
                    {
                        if (body[key] != null)
                        {
                            c[key] = S(body[key]);
                        }
                    }
                }
                return Json(c.DeepClone());
            }));
        }

        // The company's cockpit: a plain page for a signed-in user.
        private void MapCockpit(WebApplication app)
        {
            app.MapGet("/cockpit/", Locked(this, (ctx, body) =>
                Results.Content("<html><body><h1>" + S(Store.Data["company"]["company-name"]) + " cockpit</h1></body></html>", "text/html")));
        }

        // Endpoints that in the real world live on other hosts: collectors, geocoding, the IoT device, the CA.
        private void MapOutside(WebApplication app)
        {
            app.MapPost("/api/v1/data", Locked(this, (ctx, body) =>
            {
                if (body is not JsonObject && body is not JsonArray || body.ToJsonString() == "{}" || body.ToJsonString() == "[]")
                {
                    return Err(400, "NO_DATA");
                }
                Store.CollectedData.Add(body);
                return Json(new JsonObject { ["received"] = Store.CollectedData.Count }, 201);
            }));
            app.MapGet("/geocoding/v1/reverse", Locked(this, (ctx, body) =>
            {
                var parts = ctx.Request.Query["location"].ToString().Split(',');
                if (parts.Length != 2 || !double.TryParse(parts[0], System.Globalization.CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture, out var lng))
                {
                    return Err(400, "INVALID_LOCATION");
                }
                var place = Store.Arr("places").OfType<JsonObject>()
                    .OrderBy(p => Math.Pow(p["lat"].GetValue<double>() - lat, 2) + Math.Pow(p["lng"].GetValue<double>() - lng, 2)).FirstOrDefault();
                var location = place?.DeepClone().AsObject() ?? new JsonObject();
                location["latLng"] = new JsonObject { ["lat"] = lat, ["lng"] = lng };
                return Json(new JsonObject
                {
                    ["info"] = new JsonObject { ["statuscode"] = 0 },
                    ["results"] = new JsonArray(new JsonObject
                    {
                        ["providedLocation"] = new JsonObject { ["latLng"] = new JsonObject { ["lat"] = lat, ["lng"] = lng } },
                        ["locations"] = new JsonArray(location)
                    })
                });
            }));
            app.MapPost("/config/wifi/connect.cgi", (Delegate)(async (HttpContext ctx) => await DeviceForm(ctx, "wifi")));
            app.MapMethods("/reboot.cgi", new[] { "GET", "POST" }, Locked(this, (ctx, body) =>
            {
                Store.Data["iot"]["reboots"] = (L(Store.Data["iot"]["reboots"]) ?? 0) + 1;
                return Results.Text("OK", "text/plain");
            }));
            app.MapGet("/status.tpl", Locked(this, (ctx, body) =>
            {
                // Each state is OK once the form it names was posted to the device.
                var status = Store.Data["iot"]["status"].AsObject();
                var text = string.Join(" ", status.Select(p => p.Key + ":" + (Store.DeviceForms.ContainsKey(S(p.Value)) ? "OK" : "NOK")));
                return Results.Text($"<html><body><h1>{S(Store.Data["iot"]["name"])} Status: {text}</h1></body></html>", "text/html");
            }));
            app.MapMethods("/config/att_dev.cgi", new[] { "GET", "POST" }, Locked(this, (ctx, body) => Json(Store.Data["iot"]["att_dev"].DeepClone())));
            app.MapPost("/config/sec/{file}", async (HttpContext ctx, string file) => await DeviceForm(ctx, file));
            app.MapGet("/api/ecosystem", Locked(this, (ctx, body) =>
            {
                string name = ctx.Request.Headers["name"];
                return Json(new JsonObject
                {
                    ["results"] = new JsonArray(Store.Arr("ecosystems").OfType<JsonObject>()
                        .Where(e => string.IsNullOrEmpty(name) || S(e["name"]) == name).Select(e => e.DeepClone()).ToArray())
                });
            }));
            app.MapGet("/api/ca-certificate", Locked(this, (ctx, body) => Json(Store.Data["ca-certificate"].DeepClone())));
            app.MapGet("/api/root-certificate", Locked(this, (ctx, body) => Json(Store.Data["root-certificate"].DeepClone())));
            app.MapPost("/api/certificate-request", Locked(this, (ctx, body) =>
            {
                var name = S(body["name"]);
                if (string.IsNullOrWhiteSpace(name) || Store.Find("ecosystems", "id", S(body["ecosystemId"])) == null)
                {
                    return Err(400, "INVALID_CERTIFICATE_REQUEST");
                }
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
                var result = new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["cert"] = cert.ExportCertificatePem(), ["privateKey"] = rsa.ExportPkcs8PrivateKeyPem() };
                Store.CertificateRequests.Add(body);
                return Json(result, 201);
            }));
        }

        private async Task<IResult> DeviceForm(HttpContext ctx, string name)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            lock (Store.Lock)
            {
                Store.DeviceForms[name] = text;
            }
            return Results.Text("OK", "text/plain");
        }
    }
}
