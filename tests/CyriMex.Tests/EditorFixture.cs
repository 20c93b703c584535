using System.Runtime.CompilerServices;
using Xunit;
using Cysharp.Threading.Tasks;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO;
using CyriMex.Runtime.Modules.TSO.Services;
using UnityEditor;
using UnityEngine.UIElements;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyriMex.Tests
{
    /// <summary>
    /// One editor for the whole test run: a temporary Unity project whose Assets/CyriMex is src/Editor,
    /// and the editor loop started on it with the project's start-up hooks run.
    /// </summary>
    internal static class EditorFixture
    {
        public static readonly TsoServer.TsoService Service = StartService();

        public static readonly string ProjectPath = Start();

        [ModuleInitializer]
        internal static void StartWithTheTests() => _ = ProjectPath;

        static string Start([CallerFilePath] string thisFile = "")
        {
            var src = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "src"));
            var project = Directory.CreateTempSubdirectory("cyrimex-project-").FullName;
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Editor Default Resources"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "CyriMex"), Path.Combine(src, "Editor"));
            Directory.CreateSymbolicLink(Path.Combine(project, "Assets", "Editor Default Resources", "CyriMex"), Path.Combine(src, "Editor"));
            EditorHost.Start(project, typeof(CyriMex.Editor.CyriMexWindow).Assembly);
            return project;
        }

        static TsoServer.TsoService StartService()
        {
            var service = TsoServer.TsoService.Start(0, log: TextWriter.Null);
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", service.HostMapEntry);
            return service;
        }

        public static T Run<T>(Func<UniTask<T>> action) => EditorHost.Invoke(() => action().AsTask()).GetAwaiter().GetResult();

        public static void Run(Func<UniTask> action) => EditorHost.Invoke(() => action().AsTask()).GetAwaiter().GetResult();

        public static TsoDataRepository Store => (TsoDataRepository)ServiceLocator.Resolve<ITsoDataService>();

        /// <summary>Stores a sign-in with a live token pair of the service, or with the given access token.</summary>
        public static void SignIn(string accessToken = null)
        {
            var (access, refresh) = Service.IssueTokens();
            Run(() => Store.SetAsync(new TsoData(TsoEnvironment.Prod, accessToken ?? access, refresh, true)));
        }

        /// <summary>Clicks a button of the given root, then waits until the editor's async work is done.</summary>
        public static void Click(VisualElement root, string name)
        {
            Assert.True(EditorHost.Invoke(() => root.Q<Button>(name).Click()), name + " was not clickable");
            EditorHost.WaitIdle(TimeSpan.FromSeconds(10));
        }

        public static bool IsShown(VisualElement element)
        {
            for (; element != null; element = element.parent)
                if (element.style.display.value == DisplayStyle.None) return false;
            return true;
        }
    }
}
