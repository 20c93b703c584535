using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using UnityEditor;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyriMex.Tests
{
    /// <summary>
    /// One editor for the whole test run: a temporary Unity project whose Assets/CyriMex is src/Editor,
    /// and the editor loop started on it with the project's start-up hooks run.
    /// </summary>
    internal static class EditorFixture
    {
        public static readonly string ProjectPath = Start();

        public static string AssetsPath => Path.Combine(ProjectPath, "Assets");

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

        public static T Run<T>(Func<UniTask<T>> action) => EditorHost.Invoke(() => action().AsTask()).GetAwaiter().GetResult();

        public static void Run(Func<UniTask> action) => EditorHost.Invoke(() => action().AsTask()).GetAwaiter().GetResult();
    }
}
