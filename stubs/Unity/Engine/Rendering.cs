// Stand-in for Unity's rendering and physics components and assets: Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh, Material, Shader, Collider, TextAsset.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderers, mesh filters and materials only hold references and names, meshes only index
    /// lists, and colliders are empty, so nothing here draws or collides as Unity's classes do.
    /// </summary>
    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new[] { value };
                else materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // Only the index lists of the sub-meshes are kept (set with SetIndices).
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        readonly List<int[]> subMeshes = new List<int[]>();

        public Mesh() { name = string.Empty; }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (subMeshes.Count > value) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
            }
        }

        // Each topology takes whole primitives: three indices a triangle, four a quad, two a line, one a point.
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            CheckSubMesh(submesh);
            var perPrimitive = topology switch { MeshTopology.Triangles => 3, MeshTopology.Quads => 4, MeshTopology.Lines => 2, _ => 1 };
            if (indices == null || indices.Length % perPrimitive != 0)
                throw new ArgumentException($"The number of supplied indices must be a multiple of {perPrimitive} for {topology}.", nameof(indices));
            // No vertices are kept, so unlike Unity the index values are not checked against a
            // vertex count.
            subMeshes[submesh] = (int[])indices.Clone();
        }

        public uint GetIndexCount(int submesh)
        {
            CheckSubMesh(submesh);
            return (uint)subMeshes[submesh].Length;
        }

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
                throw new ArgumentOutOfRangeException(nameof(submesh), $"Sub-mesh index {submesh} is out of bounds (subMeshCount {subMeshes.Count}).");
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
            name = string.Empty;
        }

        public Shader shader { get; set; }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var texture) ? texture : null;
    }

    // A shader is its name and its property list (made by UnityEditor.ShaderUtil.CreateShaderAsset from ShaderLab source).
    public sealed class Shader : Object
    {
        static readonly List<Shader> known = new List<Shader>();
        readonly (string name, ShaderPropertyType type)[] properties;

        internal Shader(string name, IEnumerable<(string, ShaderPropertyType)> properties)
        {
            this.name = name;
            this.properties = properties.ToArray();
            lock (known) known.Add(this);
        }

        // The shader of that name made most recently; null when there is none.
        public static Shader Find(string name)
        {
            // Sees only shaders made by this constructor in this process, not Unity's built-in or
            // project shaders.
            lock (known) return known.LastOrDefault(s => s != null && s.name == name);
        }

        public int GetPropertyCount() => properties.Length;
        public string GetPropertyName(int propertyIndex) => properties[propertyIndex].name;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }

    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { this.text = text; name = string.Empty; }
        public string text { get; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture }
}
