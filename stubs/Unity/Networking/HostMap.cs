// Stand-in for the network under Unity's UnityWebRequest and the host's web browser: requests go only to loopback, through a host map.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // UNITY_HOST_MAP="host=http://127.0.0.1:PORT[;host2=http://127.0.0.1:PORT2]", read at each request: a URL whose host is
    // mapped gets the loopback base's scheme, host and port, keeping its path and query. A loopback URL goes as it is;
    // any other host fails as "Cannot resolve destination host" and nothing is sent.
    internal static class HostMap
    {
        const int RedirectLimit = 32;

        /// <summary>
        /// No proxy is used and no cookies are kept between requests, while Unity keeps a cookie
        /// cache that it sends back on later requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = false, UseCookies = false });

        internal static Uri Resolve(string url, out string error)
        {
            error = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { error = "Malformed URL"; return null; }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) { error = "Unsupported Protocol"; return null; }
            foreach (var entry in (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = entry.IndexOf('=');
                if (equals < 0 || !string.Equals(entry.Substring(0, equals).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                if (!Uri.TryCreate(entry.Substring(equals + 1).Trim(), UriKind.Absolute, out var target) || !IsLoopback(target.Host))
                {
                    error = $"UNITY_HOST_MAP maps {uri.Host} to a base that is not a loopback URL";
                    return null;
                }
                return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
            }
            if (IsLoopback(uri.Host)) return uri;
            error = "Cannot resolve destination host";
            return null;
        }

        static bool IsLoopback(string host) =>
            string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || IPAddress.TryParse(host.Trim('[', ']'), out var address) && IPAddress.IsLoopback(address);

        // Sends through the map, following redirects (each one mapped again). Throws HttpRequestException with Unity's
        // wording for a host that cannot be reached.
        internal static async Task<HttpResponseMessage> SendAsync(string url, string method, byte[] body, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            for (var redirects = 0; ; redirects++)
            {
                var uri = Resolve(url, out var error) ?? throw new HttpRequestException(error);
                var request = new HttpRequestMessage(new HttpMethod(method), uri);
                if (body != null) request.Content = new ByteArrayContent(body);
                foreach (var header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) || !request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                HttpResponseMessage response;
                try { response = await client.SendAsync(request, cancellationToken); }
                catch (HttpRequestException e) when (e.InnerException is SocketException)
                {
                    throw new HttpRequestException("Cannot connect to destination host", e);
                }
                var code = (int)response.StatusCode;
                if (code < 300 || code >= 400 || response.Headers.Location == null || redirects >= RedirectLimit) return response;
                url = new Uri(new Uri(url), response.Headers.Location).AbsoluteUri;
                if (code == 303 || (code <= 302 && method == "POST")) { method = "GET"; body = null; }
                response.Dispose();
            }
        }

        // The host's browser, in text: fetches the page in the background and prints its text to standard output.
        internal static void Browse(string url)
        {
            UnityWebRequest.RequestStarted();
            Task.Run(async () =>
            {
                try
                {
                    using var response = await SendAsync(url, "GET", null, new Dictionary<string, string>(), CancellationToken.None);
                    var body = await response.Content.ReadAsStringAsync();
                    var html = response.Content.Headers.ContentType?.MediaType?.Contains("html") ?? false;
                    Console.Out.WriteLine($"[browser] {url} ({(int)response.StatusCode} {response.ReasonPhrase})\n{(html ? HtmlText(body) : body.Trim())}");
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[browser] cannot open {url}: {e.Message}");
                }
                finally
                {
                    UnityWebRequest.RequestEnded();
                }
            });
        }

        /// <summary>
        /// A real browser renders the page; this keeps only its text: it drops script and style
        /// blocks and all tags, breaks lines at br and at closing paragraph, div, heading,
        /// list-item, row, title and pre tags, decodes entities and drops blank lines.
        /// </summary>
        static string HtmlText(string html)
        {
            var text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*(br|/p|/div|/h[1-6]|/li|/tr|/title|/pre)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            var lines = new List<string>();
            foreach (var line in text.Split('\n'))
            {
                var trimmed = Regex.Replace(line, @"[ \t\r]+", " ").Trim();
                if (trimmed.Length > 0) lines.Add(trimmed);
            }
            return string.Join("\n", lines);
        }
    }
}
