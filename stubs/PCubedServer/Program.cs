// Stand-in for the game's server (PCubed): an HTTP server on 127.0.0.1 that answers every request the
// client's services send. State (users, sessions, inbox messages) lives in memory and in a JSON file;
// the GameData config payload is built from the game's own game_data.json. Request hashes are not checked.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class Program
{
    /// <summary>
    /// Options: --port N (5080), --state FILE (pcubed-state.json), --game-data FILE (src/Resources/game_data.json).
    /// </summary>
    public static void Main(string[] args)
    {
        int port = 5080;
        string state = "pcubed-state.json", gameData = Path.Combine("src", "Resources", "game_data.json");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--state") state = args[i + 1];
            else if (args[i] == "--game-data") gameData = args[i + 1];
        }
        using (Running running = (Running)Start(port, state, gameData))
        {
            Console.WriteLine("PCubed stand-in listening on http://127.0.0.1:" + port + ", state in " + Path.GetFullPath(state));
            running.WaitForShutdown();
        }
    }

    /// <summary>
    /// Starts the server on 127.0.0.1:port; disposing the result stops it.
    /// </summary>
    public static IDisposable Start(int port, string stateFile, string gameDataPath)
    {
        GameServer server = new GameServer(stateFile, gameDataPath);
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        WebApplication app = builder.Build();
        app.MapGet("/config/{version}/{file}", (string file) => server.Payload(file));
        app.MapPost("/{**path}", (HttpContext context) => server.Handle(context));
        app.StartAsync().GetAwaiter().GetResult();
        return new Running(app);
    }

    private sealed class Running : IDisposable
    {
        private readonly WebApplication m_app;
        public Running(WebApplication app) { m_app = app; }
        public void WaitForShutdown() { m_app.Lifetime.ApplicationStopping.WaitHandle.WaitOne(); }
        public void Dispose()
        {
            m_app.StopAsync().GetAwaiter().GetResult();
            m_app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}

/// <summary>
/// Requests are {"msg": {...args, app_version, nonce, session_id}, "key", "hash"}; answers are JSON
/// objects, with {"error": {"code", "message"}} for a refused request (codes as the client's Error enum).
/// </summary>
sealed class GameServer
{
    private const int OldAppVersion = 100, InvalidSession = 101, InvalidToken = 102;
    private static readonly string[] s_sessionPaths = { "/user/upgrade", "/user/state/public", "/messages/list", "/messages/read", "/device/register", "/aws/login", "/social/friends" };

    private readonly string m_stateFile;
    private readonly string m_gameDataPath;
    private readonly object m_lock = new object();
    private JsonObject m_state;
    private DateTime m_stateTime;
    private bool m_dirty;

    public GameServer(string stateFile, string gameDataPath)
    {
        m_stateFile = Path.GetFullPath(stateFile);
        m_gameDataPath = gameDataPath;
    }

    public async Task Handle(HttpContext context)
    {
        JsonObject msg = null;
        try
        {
            msg = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())?["msg"] as JsonObject;
        }
        catch (JsonException)
        {
        }
        if (msg == null)
        {
            context.Response.StatusCode = 400;
            return;
        }

        JsonObject answer;
        lock (m_lock)
        {
            Reload();
            answer = Answer(context.Request.Path.Value, msg, "http://" + context.Request.Host);
            if (m_dirty) Save();
        }
        if (answer == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(answer.ToJsonString());
    }

    /// <summary>
    /// The GameData asset bundle: a zip holding game_data.json (the engine stand-in's bundle format).
    /// </summary>
    public IResult Payload(string file)
    {
        return file == "GameData.unity3d" ? Results.Bytes(GameDataBundle(), "application/octet-stream") : Results.NotFound();
    }

    private JsonObject Answer(string path, JsonObject msg, string baseUrl)
    {
        string minVersion = Str(m_state, "min_app_version");
        Version version;
        if (minVersion != null && Version.TryParse(Str(msg, "app_version"), out version) && version < Version.Parse(minVersion))
            return Error(OldAppVersion, "This version of the app is too old");

        string type = Str(msg, "type"), id = Str(msg, "id"), token = Str(msg, "token");
        switch (path)
        {
            case "/handshake":
                return new JsonObject { ["address"] = baseUrl };
            case "/time":
                return new JsonObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            case "/config/manifest":
                byte[] bundle = GameDataBundle();
                long configVersion = (long?)msg["config_version"] ?? 1;
                return new JsonObject { ["resources"] = new JsonArray(new JsonObject {
                    ["name"] = "GameData", ["url"] = baseUrl + "/config/" + configVersion + "/GameData.unity3d",
                    ["version"] = BitConverter.ToInt32(SHA256.HashData(bundle), 0) & int.MaxValue, ["crc"] = 0 }) };
            case "/user/auth":
                if (type == "guid")
                {
                    id = token = Guid.NewGuid().ToString("N");
                    AddUser(type, id, token);
                }
                else if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(token))
                {
                    return Error(InvalidToken, "No credentials for " + type);
                }
                return new JsonObject { ["auth"] = Service(type, id, token, false) };
            case "/user/login":
                JsonObject loginUser = FindUser(type, id);
                if (loginUser == null || Str(FindService(loginUser, type, id), "token") != token)
                    return Error(InvalidToken, "Unknown credentials");
                string session = Guid.NewGuid().ToString("N");
                Obj(m_state, "sessions")[session] = (long)loginUser["id"];
                m_dirty = true;
                return new JsonObject { ["session_id"] = session, ["user"] = UserTree(loginUser) };
            case "/user/create":
                return new JsonObject { ["user"] = UserTree(FindUser(type, id) ?? AddUser(type, id, token)) };
        }

        if (!s_sessionPaths.Contains(path))
            return null;
        long? userId = (long?)Obj(m_state, "sessions")[Str(msg, "session_id") ?? ""];
        JsonObject user = userId == null ? null : Arr(m_state, "users").OfType<JsonObject>().FirstOrDefault(u => (long)u["id"] == userId);
        if (user == null)
            return Error(InvalidSession, "Not logged in");

        m_dirty |= path != "/messages/list" && path != "/social/friends";
        switch (path)
        {
            case "/user/upgrade":
                JsonArray services = Arr(user, "services");
                foreach (JsonObject service in services.OfType<JsonObject>().ToList())
                {
                    service.Remove("primary");
                    if (Str(service, "type") == type) services.Remove(service);
                }
                services.Add(Service(type, id, token, true));
                return new JsonObject { ["user"] = UserTree(user) };
            case "/user/state/public":
                user["public_state"] = Str(msg, "state");
                return new JsonObject();
            case "/social/friends":
                JsonArray friends = new JsonArray();
                foreach (JsonObject other in Arr(m_state, "users").OfType<JsonObject>())
                    if (other != user && Arr(other, "services").OfType<JsonObject>().Any(s => Str(s, "type") == "facebook"))
                        friends.Add(new JsonObject { ["id"] = (long)other["id"], ["name"] = Str(other, "name"), ["public_state"] = Str(other, "public_state") });
                return new JsonObject { ["friends"] = friends };
            case "/device/register":
                JsonArray devices = Arr(user, "devices");
                if (!devices.Any(d => Str(d.AsObject(), "push_token") == Str(msg, "push_token")))
                    devices.Add(new JsonObject { ["push_token"] = Str(msg, "push_token"), ["platform"] = Str(msg, "platform") });
                return new JsonObject();
            case "/aws/login":
                return new JsonObject {
                    ["aws_creds"] = new JsonObject { ["IdentityId"] = "local:" + new Guid(MD5.HashData(Encoding.UTF8.GetBytes(userId.ToString()))), ["Token"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)) },
                    ["aws_role_arn"] = "arn:aws:iam::000000000000:role/pcubed-stand-in" };
            case "/messages/read":
                JsonObject read = Arr(m_state, "messages").OfType<JsonObject>().FirstOrDefault(m => Str(m, "guid") == Str(msg, "guid"));
                if (read != null && ((long?)read["to"] ?? 0) != 0) Arr(m_state, "messages").Remove(read);
                else if (read != null) Arr(read, "read_by").Add(userId.Value);
                return new JsonObject();
            case "/messages/list":
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                JsonArray list = new JsonArray();
                foreach (JsonObject message in Arr(m_state, "messages").OfType<JsonObject>())
                {
                    long to = (long?)message["to"] ?? 0;
                    if ((to == 0 || to == userId) && (long)message["expiry"] > now)
                        list.Add(new JsonObject {
                            ["guid"] = Str(message, "guid"), ["type"] = Str(message, "type") ?? "app", ["expiry"] = (long)message["expiry"],
                            ["user_message"] = to != 0, ["read"] = Arr(message, "read_by").Any(r => (long)r == userId),
                            ["data"] = message["data"]?.DeepClone() ?? new JsonObject() });
                }
                return new JsonObject { ["messages"] = list };
        }
        return null;
    }

    private JsonObject AddUser(string type, string id, string token)
    {
        long userId = (long?)m_state["next_user_id"] ?? 100001;
        m_state["next_user_id"] = userId + 1;
        JsonObject user = new JsonObject { ["id"] = userId, ["name"] = "Player " + userId, ["alias"] = "Player" + userId, ["services"] = new JsonArray(Service(type, id, token, true)) };
        Arr(m_state, "users").Add(user);
        m_dirty = true;
        return user;
    }

    private JsonObject FindUser(string type, string id)
    {
        return Arr(m_state, "users").OfType<JsonObject>().FirstOrDefault(u => FindService(u, type, id) != null);
    }

    private static JsonObject FindService(JsonObject user, string type, string id)
    {
        return Arr(user, "services").OfType<JsonObject>().FirstOrDefault(s => Str(s, "type") == type && Str(s, "id") == id);
    }

    private static JsonObject Service(string type, string id, string token, bool primary)
    {
        JsonObject service = new JsonObject { ["type"] = type, ["id"] = id, ["token"] = token };
        if (primary) service["primary"] = true;
        return service;
    }

    private static JsonObject UserTree(JsonObject user)
    {
        return new JsonObject { ["id"] = (long)user["id"], ["name"] = Str(user, "name"), ["alias"] = Str(user, "alias"), ["hasapp"] = true, ["services"] = user["services"].DeepClone() };
    }

    private static JsonObject Error(int code, string message)
    {
        return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };
    }

    private static string Str(JsonObject o, string key)
    {
        string value;
        return o[key] is JsonValue v && v.TryGetValue(out value) ? value : null;
    }

    private static JsonObject Obj(JsonObject o, string key)
    {
        return o[key] as JsonObject ?? (JsonObject)(o[key] = new JsonObject());
    }

    private static JsonArray Arr(JsonObject o, string key)
    {
        return o[key] as JsonArray ?? (JsonArray)(o[key] = new JsonArray());
    }

    /// <summary>
    /// Reads the state file when it changed since this server last read or wrote it (so messages can
    /// be added while it runs). Messages get a guid and an expiry (30 days on) when they have none.
    /// </summary>
    private void Reload()
    {
        DateTime time = File.Exists(m_stateFile) ? File.GetLastWriteTimeUtc(m_stateFile) : DateTime.MinValue;
        if (m_state != null && time == m_stateTime)
            return;
        m_state = time == DateTime.MinValue ? new JsonObject() : JsonNode.Parse(File.ReadAllText(m_stateFile)) as JsonObject ?? new JsonObject();
        m_stateTime = time;
        foreach (JsonObject message in Arr(m_state, "messages").OfType<JsonObject>())
        {
            if (Str(message, "guid") == null) { message["guid"] = Guid.NewGuid().ToString(); m_dirty = true; }
            if (message["expiry"] == null) { message["expiry"] = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeMilliseconds(); m_dirty = true; }
        }
    }

    private void Save()
    {
        File.WriteAllText(m_stateFile, m_state.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        m_stateTime = File.GetLastWriteTimeUtc(m_stateFile);
        m_dirty = false;
    }

    private byte[] GameDataBundle()
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            ZipArchiveEntry entry = zip.CreateEntry("game_data.json");
            entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
            using (Stream entryStream = entry.Open())
            {
                byte[] data = File.ReadAllBytes(m_gameDataPath);
                entryStream.Write(data, 0, data.Length);
            }
        }
        return stream.ToArray();
    }
}
