/*
 * Checks the item statistics against small scenes built in the editor. NewItem, Child and NewMesh
 * assemble an item, its child objects and a mesh with chosen sub-mesh sizes. One test opens the
 * statistics window and reads its label, the copy button's clipboard output and the result of
 * clearing the target. The other test builds the report directly from shared meshes, materials and
 * textures. Each scene is built inside EditorHost.Invoke, and Figures pulls the value after the
 * last colon on each report line.
 */
using CyriMex.Editor;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VCI;
using Xunit;
using static CyriMex.Tests.EditorFixture;

namespace CyriMex.Tests
{
    public class StatisticsTests
    {
        static Mesh NewMesh(params int[] indexCounts)
        {
            // Each count becomes one sub-mesh of zero-filled indices: counts divisible by 3 are
            // triangles, others are points. For example, NewMesh(36, 4, 5) gives 12 triangles, 4
            // points and 5 points.
            var mesh = new Mesh { subMeshCount = indexCounts.Length };
            for (var i = 0; i < indexCounts.Length; i++)
                mesh.SetIndices(new int[indexCounts[i]], indexCounts[i] % 3 == 0 ? MeshTopology.Triangles : MeshTopology.Points, i);
            return mesh;
        }

        static TsoItemDescriptor NewItem(string name)
        {
            var gameObject = new GameObject(name);
            var descriptor = gameObject.AddComponent<TsoItemDescriptor>();
            // The VCIObject is fetched, not added, and the title is set to the same name as the
            // object.
            gameObject.GetComponent<VCIObject>().Meta.title = name;
            return descriptor;
        }

        static GameObject Child(TsoItemDescriptor item, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(item.transform);
            return child;
        }

        // The figure of each report line, in the report's order.
        static string[] Figures(string report) => report.Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(l => l[(l.LastIndexOf(':') + 2)..].TrimEnd('\r')).ToArray();

        /// <summary>
        /// With no target set, the label is empty and copying leaves the clipboard unchanged.
        /// </summary>
        [Fact]
        public void ShowStatisticsReportsTheItemWithItsLimitsAndCopiesThePlainReport()
        {
            var root = EditorHost.Invoke(() =>
            {
                var item = NewItem("Crowd");
                for (var i = 0; i < 6; i++) Child(item, "Body" + i).AddComponent<SkinnedMeshRenderer>();
                item.GetComponent<VCIObject>().Scripts.Add(new VCIScript { source = "a\nb\n" });
                TsoItemStatisticsWindow.ShowStatistics(item);
                // Single fails unless exactly one statistics window is open.
                return EditorWindow.openWindows.OfType<TsoItemStatisticsWindow>().Single().rootVisualElement;
            });

            var shown = root.Q<Label>("statistics_label").text;
            Assert.Contains("Crowd", shown.Split('\n')[0]);
            // 7 counts the root plus its six children. 6 skinned renderers exceed the limit of 5,
            // so that figure is wrapped in a red color tag. "a\nb\n" yields 2, the only figure
            // shown without a limit.
            Assert.Equal(new[] { "7 / 500", "0 / 20", "<color=red>6</color> / 5", "0 / 20", "0 / 10", "0 / 10", "0 / 50000", "0 / 25", "0 / 25", "2" }, Figures(shown));

            // The clipboard is seeded first so that a copy which does nothing cannot pass.
            EditorHost.Invoke(() => GUIUtility.systemCopyBuffer = "before");
            Click(root, "copy_to_clipboard_button");
            // The copied report keeps the same order but drops the limits and the color markup.
            Assert.Equal(new[] { "7", "0", "6", "0", "0", "0", "0", "0", "0", "2" }, Figures(EditorHost.Invoke(() => GUIUtility.systemCopyBuffer)));

            EditorHost.Invoke(() => root.Q<UnityEditor.UIElements.ObjectField>("target_object_field").value = null);
            Assert.Equal(string.Empty, root.Q<Label>("statistics_label").text);
            // With the target cleared, the copy button must not overwrite the clipboard.
            EditorHost.Invoke(() => GUIUtility.systemCopyBuffer = "kept");
            Click(root, "copy_to_clipboard_button");
            Assert.Equal("kept", EditorHost.Invoke(() => GUIUtility.systemCopyBuffer));
        }

        [Fact]
        public void FiguresCountSharedAssetsOnceAndEveryMeshUse()
        {
            var report = EditorHost.Invoke(() =>
            {
                // The shader declares two 2D texture slots and one Float, so each material can
                // hold at most two textures.
                var shader = ShaderUtil.CreateShaderAsset("Shader \"Counting\" { Properties { _MainTex (\"Main\", 2D) = \"white\" {} _BumpMap (\"Bump\", 2D) = \"bump\" {} _Glossiness (\"Gloss\", Float) = 0 } SubShader { Pass { } } }");
                // Both materials use this texture, yet it is counted once: 1024² plus 2048×1024
                // makes the three 1024² units.
                var shared = new Texture2D(1024, 1024);
                var first = new Material(shader);
                first.SetTexture("_MainTex", shared);
                first.SetTexture("_BumpMap", new Texture2D(2048, 1024));
                var second = new Material(shader);
                second.SetTexture("_MainTex", shared);
                var mesh = NewMesh(36, 4, 5);

                var item = NewItem("Counted");
                var solid = Child(item, "Solid");
                solid.AddComponent<MeshFilter>().sharedMesh = mesh;
                // Four slots, including a null and a repeat of first, still count as 2 materials.
                solid.AddComponent<MeshRenderer>().sharedMaterials = new[] { first, null, second, first };
                solid.AddComponent<BoxCollider>();
                var skinned = Child(item, "Skinned");
                // The skinned child holds the same mesh in both its MeshFilter and its
                // SkinnedMeshRenderer, and each of these adds a use.
                skinned.AddComponent<MeshFilter>().sharedMesh = mesh;
                var skin = skinned.AddComponent<SkinnedMeshRenderer>();
                skin.sharedMesh = mesh;
                skin.sharedMaterials = new[] { second };
                item.GetComponent<VCIObject>().Scripts.Add(new VCIScript { textAsset = new TextAsset("x\ny"), source = "1\n2\n3\n4\n" });
                item.GetComponent<VCIObject>().Scripts.Add(new VCIScript { source = "a\nb\n" });
                // With false, the report carries bare figures, as the expected values show.
                return TsoItemStatistics.FromDescriptor(item).ToReport(false);
            });

            // 3 transforms, 1 mesh renderer, 1 skinned, 2 materials, 2 textures, 3 × 1024², the mesh used 3 times
            // with 12 + 1 + 1 polygons and 3 sub-meshes, 1 collider, 1 + 2 script lines.
            Assert.Equal(new[] { "3", "1", "1", "2", "2", "3", "42", "1", "9", "3" }, Figures(report));
        }
    }
}
