// Stand-in for Unity's AssetDatabase and EditorGUIUtility (UnityEditor): assets are files under the project folder, by project-relative path.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        // One object per file, reused while the file is unchanged, as Unity hands out the same asset.
        static readonly Dictionary<string, (DateTime written, Object asset)> loaded = new Dictionary<string, (DateTime, Object)>();

        // The Unity project folder: the parent of Application.dataPath (its Assets folder).
        internal static string ProjectFolder => Path.GetDirectoryName(Path.GetFullPath(Application.dataPath).TrimEnd('/', '\\'));

        static string FullPath(string assetPath) =>
            string.IsNullOrEmpty(assetPath) || Path.IsPathRooted(assetPath) ? null : Path.GetFullPath(Path.Combine(ProjectFolder, assetPath));

        // .uxml gives a VisualTreeAsset, .uss a StyleSheet, .png a Texture2D, any other file a TextAsset;
        // null when the file is missing or the asset is not a T.
        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => Load(assetPath) as T;

        internal static Object Load(string assetPath)
        {
            var path = FullPath(assetPath);
            if (path == null || !File.Exists(path))
            {
                StandInTrace.Write($"no asset at \"{assetPath}\"");
                return null;
            }
            var written = File.GetLastWriteTimeUtc(path);
            if (loaded.TryGetValue(path, out var known) && known.written == written && known.asset != null) return known.asset;
            var asset = Read(path);
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(path);
            loaded[path] = (written, asset);
            return asset;
        }

        static Object Read(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".uxml":
                    var tree = ScriptableObject.CreateInstance<VisualTreeAsset>();
                    tree.uxml = File.ReadAllText(path);
                    return tree;
                case ".uss":
                    var sheet = ScriptableObject.CreateInstance<StyleSheet>();
                    sheet.text = File.ReadAllText(path);
                    return sheet;
                case ".png":
                    return Texture2D.FromPng(File.ReadAllBytes(path));
                default:
                    return new TextAsset(File.ReadAllText(path));
            }
        }

        // Writes the object to the project-relative path (a ScriptableObject as its JSON); the object becomes that asset.
        public static void CreateAsset(Object asset, string path)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            var full = FullPath(path) ?? throw new ArgumentException($"\"{path}\" is not a project-relative path.", nameof(path));
            asset.name = Path.GetFileNameWithoutExtension(full);
            File.WriteAllText(full, JsonUtility.ToJson(asset));
            loaded[full] = (File.GetLastWriteTimeUtc(full), asset);
        }
    }

    public static class EditorGUIUtility
    {
        // Unity looks the path up under "Assets/Editor Default Resources/".
        public static Object Load(string path) => AssetDatabase.Load("Assets/Editor Default Resources/" + path);

        // The dark skin unless the "UserSkin" preference is 0.
        public static bool isProSkin => EditorPrefs.GetInt("UserSkin", 1) != 0;
    }
}
