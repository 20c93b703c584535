// Stand-in for the Unity editor application itself (no Unity API of this name): its main thread, start-up hooks and frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace UnityEditor
{
    // One editor main thread with a SynchronizationContext that queues work onto it. Each frame (about every 10 ms) it
    // advances Time, runs the player loop (whose Update phase runs coroutines and the queued work) and then
    // EditorApplication.update; queued work also runs as soon as it arrives between frames. Exceptions are logged
    // with Debug.LogException and never end the thread.
    public static class EditorHost
    {
        static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(10);
        const int QuietFramesForIdle = 10;

        static readonly object gate = new object();
        static readonly object startGate = new object();
        static readonly Queue<(SendOrPostCallback callback, object state)> work = new Queue<(SendOrPostCallback, object)>();
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static readonly HashSet<Assembly> initialized = new HashSet<Assembly>();
        static readonly MainThreadContext context = new MainThreadContext();
        static volatile Thread thread;
        static volatile bool stopping;
        static volatile int mainThreadId = -1;
        static volatile int quietFrames;
        static ManualResetEventSlim startUp;
        static bool workRan, hooked;

        internal static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        // Sets the project folder (Application.dataPath is its Assets folder) and, on the first call, starts the main
        // thread and runs, on it, the [InitializeOnLoad] static constructors and then the [InitializeOnLoadMethod] methods
        // of the loaded assemblies and of `extra`. Assemblies loaded later get the same on their next frame. A later call
        // starts nothing new: it sets the folder and runs the hooks of any assembly in `extra` not yet run.
        public static void Start(string projectPath, params Assembly[] extra)
        {
            if (projectPath != null) Application.ProjectFolder = projectPath;
            extra ??= new Assembly[0];
            ManualResetEventSlim ready;
            var started = false;
            lock (startGate)
            {
                if (!hooked)
                {
                    AppDomain.CurrentDomain.AssemblyLoad += (sender, args) =>
                    {
                        if (thread != null) Enqueue(_ => Initialize(new[] { args.LoadedAssembly }), null);
                    };
                    hooked = true;
                }
                if (thread == null)
                {
                    startUp = new ManualResetEventSlim();
                    stopping = false;
                    var signal = startUp;
                    thread = new Thread(() => MainLoop(signal, extra)) { IsBackground = true, Name = "Unity editor main thread" };
                    thread.Start();
                    started = true;
                }
                ready = startUp;
            }
            if (!IsMainThread) ready.Wait();
            if (!started && extra.Length > 0) Invoke(() => Initialize(extra));
        }

        // Ends the main thread (queued work that has not run is dropped); Start may be called again afterwards.
        public static void Stop()
        {
            Thread running;
            lock (startGate)
            {
                running = thread;
                if (running == null) return;
                stopping = true;
            }
            wake.Set();
            if (Thread.CurrentThread != running) running.Join();
        }

        // Runs the action on the main thread and waits for it, rethrowing what it throws.
        public static void Invoke(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            Invoke<object>(() => { action(); return null; });
        }

        public static T Invoke<T>(Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            if (IsMainThread) return func();
            if (thread == null) throw new InvalidOperationException("The editor loop is not running; call EditorHost.Start first.");
            T result = default;
            ExceptionDispatchInfo failure = null;
            var done = new ManualResetEventSlim();
            Enqueue(_ =>
            {
                try { result = func(); }
                catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null);
            while (!done.Wait(50))
                if (thread == null) throw new InvalidOperationException("The editor loop stopped before the call ran.");
            failure?.Throw();
            return result;
        }

        // True once nothing is queued for the main thread, no web request is in flight and ten frames (about 100 ms)
        // in a row ran no queued work and found no thread-pool work waiting; false when the timeout passes first.
        public static bool WaitIdle(TimeSpan timeout)
        {
            if (IsMainThread) throw new InvalidOperationException("WaitIdle would block the editor main thread.");
            var clock = Stopwatch.StartNew();
            while (true)
            {
                bool queued;
                lock (gate) queued = work.Count > 0;
                var idle = UnityWebRequest.InFlight == 0 && (thread == null || !queued && quietFrames >= QuietFramesForIdle);
                if (idle) return true;
                if (clock.Elapsed >= timeout) return false;
                Thread.Sleep(5);
            }
        }

        // Work for the main thread; runs at once on this thread when the editor loop is not running.
        internal static void Post(Action action)
        {
            if (thread == null) action();
            else Enqueue(_ => action(), null);
        }

        static void Enqueue(SendOrPostCallback callback, object state)
        {
            lock (gate) work.Enqueue((callback, state));
            quietFrames = 0;
            wake.Set();
        }

        // The work queued so far (not what it queues in turn). The player loop's Update.ScriptRunDelayedTasks runs it too.
        internal static void RunQueuedWork()
        {
            if (!IsMainThread) return;
            int count;
            lock (gate) count = work.Count;
            for (var i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (gate)
                {
                    if (work.Count == 0) return;
                    item = work.Dequeue();
                }
                workRan = true;
                quietFrames = 0;
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void MainLoop(ManualResetEventSlim ready, Assembly[] extra)
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                try { Initialize(AppDomain.CurrentDomain.GetAssemblies().Concat(extra)); }
                finally { ready.Set(); }
                var clock = Stopwatch.StartNew();
                var next = TimeSpan.Zero;
                while (!stopping)
                {
                    RunFrame();
                    next = next + Frame > clock.Elapsed ? next + Frame : clock.Elapsed;
                    while (!stopping)
                    {
                        RunQueuedWork();
                        var wait = next - clock.Elapsed;
                        if (wait <= TimeSpan.Zero) break;
                        wake.WaitOne(wait);
                    }
                }
            }
            finally
            {
                lock (gate) work.Clear();
                initialized.Clear();
                EditorApplication.ClearHandlers();
                mainThreadId = -1;
                lock (startGate)
                {
                    thread = null;
                    stopping = false;
                }
            }
        }

        static void RunFrame()
        {
            Time.BeginFrame();
            Coroutine.StepAll();
            EditorApplication.InvokeUpdate();
            // Work queued on the thread pool (UniTask.RunOnThreadPool) returns to this loop later, so it is not quiet.
            quietFrames = workRan || UnityWebRequest.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0 ? 0 : quietFrames + 1;
            workRan = false;
        }

        // As the editor does on loading assemblies: [InitializeOnLoad] static constructors, then [InitializeOnLoadMethod] methods.
        static void Initialize(IEnumerable<Assembly> assemblies)
        {
            var unityName = typeof(UnityEngine.Object).Assembly.GetName().Name;
            var types = assemblies
                .Where(a => a != null && !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == unityName) && initialized.Add(a))
                .SelectMany(LoadableTypes)
                .Where(t => !t.ContainsGenericParameters)
                .ToList();
            foreach (var type in types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
            {
                try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
                catch (TypeInitializationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (var type in types)
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!method.IsDefined(typeof(InitializeOnLoadMethodAttribute), false) || method.GetParameters().Length != 0) continue;
                    try { method.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
            }
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
