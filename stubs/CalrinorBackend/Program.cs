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
        (int code, string msg, object data) r;
        try { lock (gate) r = Handle(ctx.Request, path); }
        catch (KeyNotFoundException e) { r = (400, "Missing field: " + e.Message, null); }
        catch (JsonException) { r = (400, "Bad JSON", null); }
        catch (Exception e) { r = (500, e.Message, null); }
        var res = ctx.Response;
        var bytes = r.data as byte[];
        res.ContentType = bytes != null ? "application/octet-stream" : "application/json";
        bytes ??= Encoding.UTF8.GetBytes(new JObject { ["message"] = r.msg, ["data"] = (JToken)r.data }.ToString());
        res.StatusCode = r.code;
        res.Close(bytes, true);
    }

    static (int, string, object) Handle(HttpListenerRequest q, string path)
    {
        var s = path.Split('/');
        var get = q.HttpMethod == "GET";
        var auth = q.Headers["Authorization"] ?? "";
        var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
        if (!get && path == "micro_auth/oauth/logout")
            return tokens.Remove(token) ? (200, "Logged out", null) : (401, "Unknown token", null);
        if (!get && path is "micro_auth/oauth/login" or "micro_auth/oauth/register" or "micro_auth/oauth/forgot-password")
        {
            var text = new StreamReader(q.InputStream).ReadToEnd();
            var b = text.Trim() == "" ? new JObject() : JObject.Parse(text);
            string F(string k) => (string)b[k] ?? throw new KeyNotFoundException(k);
            var u = Find(db["accounts"], "email", F("email"));
            if (s[2] == "forgot-password") return u != null ? (200, "Reset mail sent", null) : (404, "Unknown email", null);
            if (s[2] == "login")
            {
                var password = F("password");
                if (u == null || (string)u["password"] != password) return (401, "Wrong email or password", null);
                return (200, "Logged in", new JObject
                {
                    ["accessToken"] = NewToken(u), ["refreshToken"] = NewToken(u),
                    ["data"] = new JObject { ["email"] = u["email"], ["id"] = u["id"] }
                });
            }
            var a = new JObject { ["id"] = 0, ["email"] = F("email"), ["firstName"] = F("firstName"), ["lastName"] = F("lastName") };
            var pw = F("password");
            if (u != null) return (409, "Email already taken", null);
            var accounts = (JArray)db["accounts"];
            a["id"] = accounts.Max(x => (int)x["id"]) + 1;
            accounts.Add(new JObject(a) { ["password"] = pw, ["purchases"] = new JArray() });
            return (200, "Registered", a);
        }
        if (get && s.Length == 5 && path.StartsWith("micro_order/order/user/") && s[4] == "items")
        {
            if (!tokens.TryGetValue(token, out var id) || id.ToString() != s[3]) return (401, "Not authorized", null);
            var items = new JArray();
            foreach (var p in Find(db["accounts"], "id", s[3])["purchases"])
            {
                var prod = Find(db["products"], "guid", (string)p["productGuid"]);
                items.Add(new JObject
                {
                    ["name"] = Find(prod["name"], "language", "en")["value"],
                    ["productGuid"] = prod["guid"], ["lisenceGuid"] = p["lisenceGuid"],
                    ["files"] = prod["files"], ["images"] = prod["images"]
                });
            }
            return (200, "OK", items);
        }
        if (get && s.Length == 3 && path.StartsWith("micro_product/product/"))
        {
            var prod = Find(db["products"], "guid", s[2]);
            return prod != null ? (200, "OK", prod) : (404, "Unknown product", null);
        }
        if (get && s.Length == 3 && path.StartsWith("micro_file/file/"))
        {
            var f = Find(db["products"].SelectMany(p => p["files"].Concat(p["images"])), "guid", s[2]);
            var file = Path.Combine(dir, "files", (string)f?["virtualPath"] ?? "");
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
