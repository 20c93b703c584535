/*
 * Loads editor assets by relative path from a local root first and a package root second, and
 * creates new assets under whichever of those folders exists on disk.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

namespace CyriMex.Runtime.Modules.TSO
{
    static class ToolKitAssetLoader
    {
        static string PrimaryRoot = @"Assets/CyriMex/";
        static string FallbackRoot = CyriMex.Runtime.Modules.PackagePaths.InstalledPackageRoot;

        public static T Load<T>(string relativePath) where T : UnityEngine.Object
        {
            var asset = AssetDatabase.LoadAssetAtPath<T>(string.Concat(PrimaryRoot, relativePath));
            // A null result from the local root triggers the package lookup; if both miss, null is
            // returned.
            if (asset == null) asset = AssetDatabase.LoadAssetAtPath<T>(string.Concat(FallbackRoot, relativePath));

            return asset;
        }

        public static void CreateAsset<T>(T asset, string fileName) where T : UnityEngine.Object
        {
            string path;
            // Each root is combined with the parent of Application.dataPath, the project folder,
            // and the local root wins when both folders exist.
            if (Directory.Exists(Path.Combine(Application.dataPath, "..", PrimaryRoot)))
            {
                path = PrimaryRoot;
            }
            else if (Directory.Exists(Path.Combine(Application.dataPath, "..", FallbackRoot)))
            {
                path = FallbackRoot;
            }
            else
                throw new DirectoryNotFoundException();

            AssetDatabase.CreateAsset(asset, Path.Combine(path, fileName));
        }
    }
}
