// Stand-in for the device portal server, which can't be had here: the in-memory store, seeded from seed.json.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Portal
{
    public sealed class PortalStore
    {
        public sealed class Session
        {
            public string Id { get; init; }
            public string CsrfToken { get; init; }
            public long UserId { get; init; }
        }

        public object Lock { get; } = new object();
        public JsonObject Data { get; }
        public long NowSeconds { get; }
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();
        public Dictionary<string, long> ResetTokens { get; } = new Dictionary<string, long>();
        public string LastResetToken { get; private set; }
        public List<JsonNode> CollectedData { get; } = new List<JsonNode>();
        public List<JsonNode> PushRegistrations { get; } = new List<JsonNode>();
        public List<JsonNode> CertificateRequests { get; } = new List<JsonNode>();
        public Dictionary<string, string> DeviceForms { get; } = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Uploads { get; } = new Dictionary<string, byte[]>();
        public Dictionary<string, JsonObject> SseRegistrations { get; } = new Dictionary<string, JsonObject>();

        public PortalStore(string seedPath)
        {
            Data = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            NowSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60 * 60;
            // Seed times <= 0 are seconds relative to the start, so the data stays recent.
            foreach (var ds in Arr("datasources"))
            {
                foreach (var dev in ds["series"].AsObject())
                {
                    foreach (var feature in dev.Value.AsObject())
                    {
                        // The values of a data source's "time-values" features are times as well.
                        bool times = ds["time-values"]?.AsArray().Any(f => f.ToString() == feature.Key) == true;
                        foreach (var sample in feature.Value.AsArray())
                        {
                            sample[0] = Abs(sample[0].GetValue<long>());
                            if (times)
                            {
                                sample[1] = Abs(sample[1].GetValue<long>());
                            }
                        }
                    }
                }
            }
            foreach (var row in Arr("trips").Concat(Arr("trip-points")).Concat(Arr("device-data")))
            {
                foreach (var key in new[] { "start_ts", "end_ts", "timestamp" })
                {
                    if (row[key] != null)
                    {
                        row[key] = Abs(row[key].GetValue<long>()) * 1000;
                    }
                }
            }
            foreach (var log in Arr("logs"))
            {
                log["time"] = Abs(log["time"].GetValue<long>());
            }
            // Files the portal serves under /media (text, or base64 for binary ones).
            foreach (var file in Data["media"]?.AsObject() ?? new JsonObject())
            {
                string text = file.Value.GetValue<string>();
                Uploads[file.Key] = file.Key.EndsWith(".dat") ? Convert.FromBase64String(text) : System.Text.Encoding.UTF8.GetBytes(text);
            }
        }

        public long Abs(long t) => t <= 0 ? NowSeconds + t : t;

        public JsonArray Arr(string name) => Data[name] as JsonArray ?? (JsonArray)(Data[name] = new JsonArray());

        public JsonObject Find(string collection, string key, string value) =>
            Arr(collection).OfType<JsonObject>().FirstOrDefault(o => o[key]?.ToString() == value);

        public long NextId(string collection) =>
            Arr(collection).OfType<JsonObject>().Select(o => o["id"]?.GetValue<long>() ?? 0).DefaultIfEmpty(0).Max() + 1;

        public static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        public Session Login(string userName, string password)
        {
            var user = Find("users", "username", userName);
            if (user == null || user["password"]?.ToString() != password)
            {
                return null;
            }
            return OpenSession(user["id"].GetValue<long>());
        }

        public Session OpenSession(long userId)
        {
            var session = new Session { Id = Token(), CsrfToken = Token(), UserId = userId };
            Sessions[session.Id] = session;
            return session;
        }

        public string CreateResetToken(long userId)
        {
            LastResetToken = Token();
            ResetTokens[LastResetToken] = userId;
            return LastResetToken;
        }

        public JsonObject User(long id) => Find("users", "id", id.ToString());

        // The device groups with their devices; a device belongs to each group its "groups" lists.
        public JsonArray GroupsWithDevices(Func<JsonObject, bool> groupFilter = null)
        {
            var result = new JsonArray();
            foreach (var g in Arr("groups").OfType<JsonObject>().Where(g => groupFilter == null || groupFilter(g)))
            {
                var copy = Public(g);
                copy["devices"] = DevicesOf(g["id"].GetValue<long>());
                result.Add(copy);
            }
            return result;
        }

        public JsonArray DevicesOf(long groupId) => new JsonArray(Arr("devices").OfType<JsonObject>()
            .Where(d => d["groups"].AsArray().Any(x => x.GetValue<long>() == groupId))
            .Select(d => (JsonNode)DeviceDto(d)).ToArray());

        public static JsonObject DeviceDto(JsonObject d) => new JsonObject
        {
            ["id"] = d["id"]?.DeepClone(),
            ["uuid"] = d["uuid"]?.DeepClone(),
            ["name"] = d["name"]?.DeepClone(),
            ["enabled"] = d["enabled"]?.DeepClone(),
            ["image"] = d["image"]?.DeepClone()
        };

        public static JsonObject Public(JsonObject o)
        {
            var copy = o.DeepClone().AsObject();
            copy.Remove("password");
            return copy;
        }

        // A group as a device-detail node with its sub-groups as descendants.
        public JsonObject Tree(JsonObject group)
        {
            var node = Public(group);
            var id = group["id"].GetValue<long>();
            node["groups"] = new JsonArray();
            node["descendants"] = new JsonArray(Arr("groups").OfType<JsonObject>()
                .Where(g => g["parent_id"] != null && g["parent_id"].GetValue<long>() == id).Select(g => (JsonNode)Tree(g)).ToArray());
            return node;
        }
    }
}
