// Stands in for the TSO web service: sign-in (OAuth authorize, token, revoke), the signed-in user's profile and icon,
// terms, and item posts. In memory, on 127.0.0.1 only; every answer is computed from what the requests send.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Answer = (int Status, string Type, byte[] Body, string Note);

namespace TsoServer
{
    public sealed class TsoOptions
    {
        public string ClientId = "YOUR_APP_ID", ClientSecret = "YOUR_APP_KEY";   // the code's registered client
        public int UserId = 1001;
        public string UserName = "Test User", ProfileText = "Signed in to the TSO stand-in.";
        public int Balance, InventoryCapacity = 100, TokenLifetimeSeconds = 3600;
    }

    public sealed record TsoItem(string Id, int UserId, string Type, string FileName, byte[] Data);

    public sealed class TsoService : IDisposable
    {
        const string ItemPath = "/ITEM_POST_PATH";
        readonly TextWriter log;
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, string> codes = new();                      // unused code -> its redirect_uri
        readonly Dictionary<string, (int User, DateTime Expires)> accessTokens = new();
        readonly Dictionary<string, int> refreshTokens = new();
        readonly Dictionary<string, TsoItem> items = new();
        int lastItemId;
        byte[] icon;

        public TsoOptions Options { get; }
        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";
        public string HostMapEntry => "api.service.example=" + Url;   // a value for the Unity stand-in's UNITY_HOST_MAP

        TsoService(int port, TsoOptions options, TextWriter log)
        {
            Options = options ?? new TsoOptions();
            this.log = log ?? Console.Out;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Port = port;
            Task.Run(Loop);
        }

        // Listens on 127.0.0.1:port (0: a free port). Logs to standard output unless given a log (TextWriter.Null: none).
        public static TsoService Start(int port = 0, TsoOptions options = null, TextWriter log = null)
        {
            for (var attempt = 0; ; attempt++)
            {
                try { return new TsoService(port != 0 ? port : FreePort(), options, log); }
                catch (HttpListenerException) when (port == 0 && attempt < 10) { }
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            try { return ((IPEndPoint)probe.LocalEndpoint).Port; } finally { probe.Stop(); }
        }

        public IReadOnlyList<TsoItem> Items { get { lock (gate) return items.Values.ToList(); } }

        // A live token pair for the account, as a finished sign-in holds (for tests that start signed in).
        public (string AccessToken, string RefreshToken) IssueTokens() { lock (gate) return Issue(Options.UserId); }

        public void Stop() { if (listener.IsListening) listener.Close(); }
        public void Dispose() => Stop();

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext c)
        {
            var (req, res) = (c.Request, c.Response);
            var path = req.Url.AbsolutePath;
            Answer a;
            try
            {
                var input = new MemoryStream();
                req.InputStream.CopyTo(input);
                lock (gate) a = Route(req, path, input.ToArray());
            }
            catch (Exception e) { a = Json(500, new { error = "server_error" }, e.Message); }
            lock (log) log.WriteLine($"[tso] {req.HttpMethod} {path} -> {a.Status}{(a.Note != null ? " " + a.Note : "")}");
            try
            {
                (res.StatusCode, res.ContentType, res.ContentLength64) = (a.Status, a.Type, a.Body.Length);
                res.OutputStream.Write(a.Body);
                res.Close();
            }
            catch (Exception) { res.Abort(); }
        }

        Answer Route(HttpListenerRequest req, string path, byte[] input) => (req.HttpMethod, path) switch
        {
            ("GET", "/oauth/authorize") => Authorize(req),
            ("POST", "/oauth/token") => Token(input),
            ("POST", "/oauth/revoke") => Bearer(req) is string t && accessTokens.Remove(t)
                ? Json(200, new { }, $"retired access {Short(t)}") : Json(401, new { error = "invalid_token" }, "unknown token"),
            ("GET", "/terms") => Text(200, "TSO stand-in: terms of use\nItems posted here stay in memory on this machine until the server stops.\n", null),
            ("GET", "/user") => Profile(req),   // the path the code requests for the profile (learned from its requests)
            ("GET", "/icon.png") => (200, "image/png", icon ??= Png(16, 16, SHA256.HashData(Encoding.UTF8.GetBytes(Options.UserId + Options.UserName))), null),
            ("POST", _) when path == ItemPath || path.StartsWith(ItemPath + "/") =>
                PostItem(req, path.Length > ItemPath.Length ? Uri.UnescapeDataString(path.Substring(ItemPath.Length + 1)) : null, input),
            _ => Text(404, "Not found: " + path + "\n", "not found"),
        };

        Answer Authorize(HttpListenerRequest req)
        {
            var q = req.QueryString;
            if (q["response_type"] != "code" || q["client_id"] != Options.ClientId)
                return Text(400, "Bad request: unknown client or response_type.\n", $"refused client_id={q["client_id"]} response_type={q["response_type"]}");
            var code = NewToken(12);
            codes[code] = q["redirect_uri"] ?? "";
            return Text(200, $"TSO stand-in sign-in\nSigned in as {Options.UserName}. Copy this code into the application:\n{code}\n", $"issued code {Short(code)}");
        }

        Answer Token(byte[] input)
        {
            Dictionary<string, string> f;
            try
            {
                using var doc = JsonDocument.Parse(input);
                f = doc.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : null);
            }
            catch (Exception) { return Json(400, new { error = "invalid_request" }, "body is not JSON"); }
            string F(string name) => f.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v) ? v : null;
            var grant = F("grant_type");
            if (grant != "authorization_code" && grant != "refresh_token") return Json(400, new { error = "unsupported_grant_type" }, $"grant {grant}");
            if (F("client_id") != Options.ClientId || F("client_secret") != Options.ClientSecret)
                return Json(401, new { error = "invalid_client" }, $"bad client {F("client_id")}");
            int user;
            string note;
            if (grant == "authorization_code")
            {
                var code = F("code");
                if (code == null || !codes.TryGetValue(code, out var redirect)) return Json(400, new { error = "invalid_grant" }, $"bad or used code {Short(code)}");
                if ((F("redirect_uri") ?? "") != redirect) return Json(400, new { error = "invalid_grant" }, "redirect_uri differs");
                codes.Remove(code);
                (user, note) = (Options.UserId, $"code {Short(code)} used");
            }
            else
            {
                var refresh = F("refresh_token");
                if (refresh == null || !refreshTokens.Remove(refresh, out user)) return Json(400, new { error = "invalid_grant" }, $"bad refresh token {Short(refresh)}");
                note = $"retired refresh {Short(refresh)}";
            }
            var (access, newRefresh) = Issue(user);
            return Json(200, new { token_type = "Bearer", expires_in = Options.TokenLifetimeSeconds, access_token = access, refresh_token = newRefresh },
                $"{grant}: {note}; issued access {Short(access)} refresh {Short(newRefresh)}");
        }

        (string, string) Issue(int user)
        {
            var (access, refresh) = (NewToken(24), NewToken(24));
            accessTokens[access] = (user, DateTime.UtcNow.AddSeconds(Options.TokenLifetimeSeconds));
            refreshTokens[refresh] = user;
            return (access, refresh);
        }

        Answer Profile(HttpListenerRequest req)
        {
            if (User(req) is not int user) return Json(401, new { error = "invalid_token" }, "no valid token");
            var icon = $"http://{req.Headers["Host"] ?? "127.0.0.1:" + Port}/icon.png";
            return Json(200, new { userId = user, name = Options.UserName, profileText = Options.ProfileText, icon, isBanned = false, balance = Options.Balance },
                $"profile of user {user}");
        }

        Answer PostItem(HttpListenerRequest req, string id, byte[] input)
        {
            if (User(req) is not int user) return Json(401, new { error = "invalid_token" }, "no valid token");
            if (ParseForm(req.ContentType, input) is not { } parts) return Json(400, new { error = "not multipart/form-data" }, "bad body");
            var kind = parts.FirstOrDefault(p => p.Name == "informId");
            var file = parts.FirstOrDefault(p => p.Name == "FILE" && p.FileName != null);
            if (kind.Data == null || file.Data == null) return Json(400, new { error = "informId and FILE are required" }, "missing field");
            string what = "update";
            if (id == null) (id, what) = ((++lastItemId).ToString(), "new");
            else if (!items.TryGetValue(id, out var old) || old.UserId != user) return Json(404, new { error = "item not found" }, $"unknown item {id}");
            var type = Encoding.UTF8.GetString(kind.Data);
            items[id] = new TsoItem(id, user, type, file.FileName, file.Data);
            var count = items.Values.Count(i => i.UserId == user);
            return Json(200, new { itemId = id, hasInventoryOverflowed = count > Options.InventoryCapacity },
                $"{what} item {id} type={type} file={file.FileName} ({file.Data.Length} bytes); user {user} holds {count}/{Options.InventoryCapacity}");
        }

        // multipart/form-data: (name, filename, data) of each part, null when the body is not one.
        static List<(string Name, string FileName, byte[] Data)> ParseForm(string contentType, byte[] body)
        {
            var m = Regex.Match(contentType ?? "", @"^\s*multipart/form-data\b.*?boundary=""?([^"";]+)", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var parts = new List<(string, string, byte[])>();
            byte[] all = [.. "\r\n"u8, .. body], delimiter = Encoding.ASCII.GetBytes("\r\n--" + m.Groups[1].Value);
            for (var at = all.AsSpan().IndexOf(delimiter); at >= 0;)
            {
                var start = at + delimiter.Length;
                if (all.AsSpan(start).StartsWith("--"u8)) return parts;
                var length = all.AsSpan(start).IndexOf(delimiter);
                var part = length < 0 ? default : all.AsSpan(start, length);
                var split = part.IndexOf("\r\n\r\n"u8);
                if (split < 0) return null;
                var headers = Encoding.UTF8.GetString(part[..split]);
                string Attribute(string name) => Regex.Match(headers, $@"\b{name}=""([^""]*)""", RegexOptions.IgnoreCase) is { Success: true } a ? a.Groups[1].Value : null;
                parts.Add((Attribute("name"), Attribute("filename"), part[(split + 4)..].ToArray()));
                at = start + length;
            }
            return null;
        }

        int? User(HttpListenerRequest req)
        {
            if (Bearer(req) is not string token || !accessTokens.TryGetValue(token, out var t)) return null;
            if (t.Expires > DateTime.UtcNow) return t.User;
            accessTokens.Remove(token);
            return null;
        }

        static string Bearer(HttpListenerRequest req) =>
            req.Headers["Authorization"] is string v && v.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? v.Substring(7).Trim() : null;

        static string NewToken(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static string Short(string token) => token == null ? "(none)" : token.Length <= 8 ? token : token.Substring(0, 8) + "…";
        static Answer Json(int status, object value, string note) => (status, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(value), note);
        static Answer Text(int status, string text, string note) => (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text), note);

        // A real PNG: 8-bit RGB in one solid colour (rgb[0..2]), zlib-compressed scanlines, a CRC-32 on each chunk.
        static byte[] Png(int width, int height, byte[] rgb)
        {
            var row = new byte[1 + width * 3];
            for (var x = 0; x < width; x++) Array.Copy(rgb, 0, row, 1 + x * 3, 3);
            var z = new MemoryStream();
            using (var zlib = new ZLibStream(z, CompressionLevel.Optimal, true))
                for (var y = 0; y < height; y++) zlib.Write(row);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 2, 0, 0, 0]);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] typed = [.. Encoding.ASCII.GetBytes(type), .. data];
            var crc = 0xFFFFFFFFu;
            foreach (var b in typed)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BigEndian((uint)data.Length)); s.Write(typed); s.Write(BigEndian(~crc));
        }

        static byte[] BigEndian(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    }
}
