// Stand-in for the shop backend, which can't be had here: a small working replacement serving the calls the plug-ins make, from data/.
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Backend
{
    static readonly object gate = new();
    static readonly Dictionary<string, int> tokens = new();
    static JObject db;
    static string dir;

    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        Start(prefix);
        Console.WriteLine("Listening on " + prefix);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix)
    {
        dir = Path.Combine(AppContext.BaseDirectory, "data");
        db = JObject.Parse(File.ReadAllText(Path.Combine(dir, "backend.json")));
        var basePath = prefix.Substring(prefix.IndexOf('/', prefix.IndexOf("//") + 2));
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { break; }
                try { Serve(ctx, ctx.Request.Url.AbsolutePath.Substring(basePath.Length - 1).Trim('/')); } catch { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Serve(HttpListenerContext ctx, string path)
    {
        (int code, string msg, object data) result;
        try { lock (gate) result = Handle(ctx.Request, path); }
        catch (KeyNotFoundException e) { result = (400, "Missing field: " + e.Message, null); }
        catch (JsonException) { result = (400, "Bad JSON", null); }
        catch (Exception e) { result = (500, e.Message, null); }
        var res = ctx.Response;
        var bytes = result.data as byte[];
        res.ContentType = bytes != null ? "application/octet-stream" : "application/json";
        bytes ??= Encoding.UTF8.GetBytes(new JObject { ["message"] = result.msg, ["data"] = (JToken)result.data }.ToString());
        res.StatusCode = result.code;
        res.Close(bytes, true);
    }

    static (int, string, object) Handle(HttpListenerRequest request, string path)
    {
        var parts = path.Split('/');
        var get = request.HttpMethod == "GET";
        var auth = request.Headers["Authorization"] ?? "";
        var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
        if (!get && path == "micro_auth/oauth/logout")
            return tokens.Remove(token) ? (200, "Logged out", null) : (401, "Unknown token", null);
        if (!get && path is "micro_auth/oauth/login" or "micro_auth/oauth/register" or "micro_auth/oauth/forgot-password")
        {
            var text = new StreamReader(request.InputStream).ReadToEnd();
            var body = text.Trim() == "" ? new JObject() : JObject.Parse(text);
            string Field(string key) => (string)body[key] ?? throw new KeyNotFoundException(key);
            var account = Find(db["accounts"], "email", Field("email"));
            if (parts[2] == "forgot-password") return account != null ? (200, "Reset mail sent", null) : (404, "Unknown email", null);
            if (parts[2] == "login")
            {
                var password = Field("password");
                if (account == null || (string)account["password"] != password) return (401, "Wrong email or password", null);
                return (200, "Logged in", new JObject
                {
                    ["accessToken"] = NewToken(account), ["refreshToken"] = NewToken(account),
                    ["data"] = new JObject { ["email"] = account["email"], ["id"] = account["id"] }
                });
            }
            var created = new JObject { ["id"] = 0, ["email"] = Field("email"), ["firstName"] = Field("firstName"), ["lastName"] = Field("lastName") };
            var newPassword = Field("password");
            if (account != null) return (409, "Email already taken", null);
            var accounts = (JArray)db["accounts"];
            created["id"] = accounts.Max(x => (int)x["id"]) + 1;
            accounts.Add(new JObject(created) { ["password"] = newPassword, ["purchases"] = new JArray() });
            return (200, "Registered", created);
        }
        if (get && parts.Length == 5 && path.StartsWith("micro_order/order/user/") && parts[4] == "items")
        {
            if (!tokens.TryGetValue(token, out var id) || id.ToString() != parts[3]) return (401, "Not authorized", null);
            var items = new JArray();
            foreach (var purchase in Find(db["accounts"], "id", parts[3])["purchases"])
            {
                var product = Find(db["products"], "guid", (string)purchase["productGuid"]);
                items.Add(new JObject
                {
                    ["name"] = Find(product["name"], "language", "en")["value"],
                    ["productGuid"] = product["guid"], ["lisenceGuid"] = purchase["lisenceGuid"],
                    ["files"] = product["files"], ["images"] = product["images"]
                });
            }
            return (200, "OK", items);
        }
        if (get && parts.Length == 3 && path.StartsWith("micro_product/product/"))
        {
            var product = Find(db["products"], "guid", parts[2]);
            return product != null ? (200, "OK", product) : (404, "Unknown product", null);
        }
        if (get && parts.Length == 3 && path.StartsWith("micro_file/file/"))
        {
            var fileEntry = Find(db["products"].SelectMany(p => p["files"].Concat(p["images"])), "guid", parts[2]);
            var file = Path.Combine(dir, "files", (string)fileEntry?["virtualPath"] ?? "");
            return File.Exists(file) ? (200, "OK", File.ReadAllBytes(file)) : (404, "Unknown file", null);
        }
        return (404, "Not found", null);
    }

    static JToken Find(IEnumerable<JToken> list, string key, string value) =>
        list.FirstOrDefault(x => string.Equals((string)x[key], value, StringComparison.OrdinalIgnoreCase));

    static string NewToken(JToken account)
    {
        var t = Guid.NewGuid().ToString("N");
        tokens[t] = (int)account["id"];
        return t;
    }
}
