// Stand-in for Unity's UnityEngine.Networking web requests: real HTTP with HttpClient, through the host map (HostMap.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static int inFlight;

        // Requests sent whose completion has not been handed to the main thread yet (the editor loop's idle check).
        internal static int InFlight => Volatile.Read(ref inFlight);
        internal static void RequestStarted() => Interlocked.Increment(ref inFlight);
        internal static void RequestEnded() => Interlocked.Decrement(ref inFlight);

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone => operation != null && operation.isDone;
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        // A multipart/form-data body with a fresh boundary.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            var boundary = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);
            var body = new MemoryStream();
            void Write(string text) { var bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); }
            foreach (var section in multipartFormSections)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{section.sectionName}\"");
                if (section.fileName != null) Write($"; filename=\"{section.fileName}\"");
                Write(section.contentType != null ? $"\r\nContent-Type: {section.contentType}\r\n\r\n" : "\r\n\r\n");
                body.Write(section.sectionData, 0, section.sectionData.Length);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            return new UnityWebRequest(uri, "POST")
            {
                uploadHandler = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary },
                downloadHandler = new DownloadHandlerBuffer(),
            };
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name.", nameof(name));
            if (value == null) throw new ArgumentException("Cannot set a request header with a null value.", nameof(value));
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its headers cannot be changed.");
            requestHeaders[name] = value;
        }

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        // Sends in the background; the operation completes on the editor main thread when the editor loop runs.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; a request can be sent only once.");
            operation = new UnityWebRequestAsyncOperation(this);
            RequestStarted();
            Task.Run(Perform);
            return operation;
        }

        async Task Perform()
        {
            try
            {
                var headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase);
                var body = uploadHandler?.data;
                if (body != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
                using var response = await HostMap.SendAsync(url, method, body, headers, abort.Token);
                var data = await response.Content.ReadAsByteArrayAsync(abort.Token);
                responseCode = (int)response.StatusCode;
                responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                var processingError = downloadHandler?.Receive(data);
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}".TrimEnd();
                }
                else if (processingError != null)
                {
                    result = Result.DataProcessingError;
                    error = processingError;
                }
                else result = Result.Success;
            }
            catch (OperationCanceledException) when (abort.IsCancellationRequested)
            {
                Fail("Request aborted");
            }
            catch (OperationCanceledException)
            {
                // HttpClient gives up after its default 100-second timeout and lands here, whereas
                // a Unity request has no timeout unless its timeout property is set; this stub has
                // no such property.
                Fail("Request timeout");
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            // When the editor loop is not running, EditorHost.Post runs this at once on the pool
            // thread, so the operation completes off the main thread, unlike Unity, which
            // completes it on the main thread.
            EditorHost.Post(() =>
            {
                try { operation.Complete(); }
                finally { RequestEnded(); }
            });
        }

        void Fail(string message)
        {
            result = Result.ConnectionError;
            error = message;
        }

        public void Abort()
        {
            if (operation != null && !operation.isDone) abort.Cancel();
        }

        public void Dispose()
        {
            Abort();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest) { this.webRequest = webRequest; }
        public UnityWebRequest webRequest { get; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        /// <summary>
        /// Always decoded as UTF-8 here; Unity takes the encoding from the charset in the
        /// response's Content-Type and falls back to UTF-8 only when none is given.
        /// </summary>
        public string text => data == null ? string.Empty : Encoding.UTF8.GetString(data);

        // Takes the response body; returns an error text when the handler cannot use it.
        internal virtual string Receive(byte[] body)
        {
            data = body;
            return null;
        }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override string Receive(byte[] body)
        {
            base.Receive(body);
            // Only PNG is decoded here; Unity's texture handler also decodes JPEG.
            texture = Texture2D.FromPng(body);
            return texture == null ? "Failed to decode the downloaded data as a PNG texture" : null;
        }

        public static Texture2D GetContent(UnityWebRequest www) =>
            (www.downloadHandler as DownloadHandlerTexture ?? throw new InvalidOperationException("The request's download handler is not a DownloadHandlerTexture.")).texture;
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data, string contentType)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A form section needs a name.", nameof(name));
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data ?? string.Empty);
            this.contentType = contentType;
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = string.IsNullOrEmpty(name) ? "file" : name;
            sectionData = data ?? throw new ArgumentNullException(nameof(data));
            this.fileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            this.contentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }
}
