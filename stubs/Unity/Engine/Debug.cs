// Stand-in for Unity's Debug, Application, Time, SystemInfo and GUIUtility: the console prints to standard output.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, Text(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);
        public static void LogError(object message) => Write(LogType.Error, Text(message), null);
        public static void LogAssertion(object message) => Write(LogType.Assert, Text(message), null);

        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());

        static string Text(object message) => message?.ToString() ?? "Null";

        // One line per entry ("Warning: ", "Error: " prefixes; an exception with its stack), then Application.logMessageReceived.
        static void Write(LogType type, string condition, string stackTrace)
        {
            var prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Assert => "Assertion failed: ", _ => "" };
            Console.Out.WriteLine(type == LogType.Exception ? stackTrace : prefix + condition);
            Application.RaiseLogMessage(condition, stackTrace ?? string.Empty, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try { handler(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
            }
        }

        static string projectFolder;

        // The Unity project folder: set by EditorHost.Start, else the UNITY_PROJECT_PATH variable, else the working folder.
        internal static string ProjectFolder
        {
            get => projectFolder ?? Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PROJECT_PATH") is { Length: > 0 } p ? p : ".");
            set => projectFolder = value == null ? null : Path.GetFullPath(value);
        }

        public static string dataPath => Path.Combine(ProjectFolder, "Assets").Replace('\\', '/');

        // The host's browser: a text browser that fetches the page through the host map and prints its text.
        public static void OpenURL(string url) => Networking.HostMap.Browse(url);
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;   // the time scale is always 1

        // The editor loop calls this at the start of each frame.
        internal static void BeginFrame()
        {
            var now = clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0f : (float)(now - lastFrame);
            lastFrame = now;
            time = (float)now;
            frameCount++;
        }
    }

    public static class SystemInfo
    {
        static string deviceId;

        // SHA-1 (hex) of this machine's id (/etc/machine-id) and host name.
        public static string deviceUniqueIdentifier => deviceId ??= ComputeDeviceId();

        static string ComputeDeviceId()
        {
            var machineId = "";
            foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (!File.Exists(path)) continue;
                machineId = File.ReadAllText(path).Trim();
                break;
            }
            var hash = SHA1.HashData(Encoding.UTF8.GetBytes(machineId + "\n" + Environment.MachineName));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }

    public static class GUIUtility
    {
        static string copyBuffer = string.Empty;

        public static string systemCopyBuffer
        {
            get => copyBuffer;
            set => copyBuffer = value ?? string.Empty;
        }
    }
}
