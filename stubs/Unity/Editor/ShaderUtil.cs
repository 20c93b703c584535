// Stand-in for Unity's UnityEditor.ShaderUtil: a shader's property list, and shaders made from ShaderLab source.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using RenderingType = UnityEngine.Rendering.ShaderPropertyType;

namespace UnityEditor
{
    public static class ShaderUtil
    {
        public enum ShaderPropertyType { Color, Vector, Float, Range, TexEnv }

        public static int GetPropertyCount(Shader s) => Checked(s).GetPropertyCount();
        public static string GetPropertyName(Shader s, int propertyIdx) => Checked(s).GetPropertyName(propertyIdx);

        public static ShaderPropertyType GetPropertyType(Shader s, int propertyIdx) => Checked(s).GetPropertyType(propertyIdx) switch
        {
            RenderingType.Color => ShaderPropertyType.Color,
            RenderingType.Vector => ShaderPropertyType.Vector,
            RenderingType.Range => ShaderPropertyType.Range,
            RenderingType.Texture => ShaderPropertyType.TexEnv,
            _ => ShaderPropertyType.Float,
        };

        static Shader Checked(Shader s) => s ?? throw new ArgumentNullException(nameof(s));

        // Reads the name (Shader "Name") and the Properties block of ShaderLab source, e.g.
        // Shader "Custom/Lit" { Properties { _MainTex ("Albedo", 2D) = "white" {} _Color ("Tint", Color) = (1,1,1,1) } ... }
        public static Shader CreateShaderAsset(string source)
        {
            // Unity compiles the whole source; this stub reads only the name and the property
            // list, and throws when there is no name.
            var header = Regex.Match(source ?? string.Empty, "Shader\\s+\"([^\"]*)\"");
            if (!header.Success) throw new ArgumentException("The source does not start a ShaderLab shader (Shader \"Name\" { ... }).", nameof(source));
            var properties = new List<(string, RenderingType)>();
            var block = Regex.Match(source, @"\bProperties\s*\{", RegexOptions.IgnoreCase);
            if (block.Success)
            {
                int start = block.Index + block.Length, end = start;
                for (var depth = 1; end < source.Length && depth > 0; end++)
                    depth += source[end] == '{' ? 1 : source[end] == '}' ? -1 : 0;
                var body = source.Substring(start, end - start);
                foreach (Match property in Regex.Matches(body, "(?:\\[[^\\]]*\\]\\s*)*(\\w+)\\s*\\(\\s*\"[^\"]*\"\\s*,\\s*(\\w+)"))
                {
                    RenderingType? type = property.Groups[2].Value.ToLowerInvariant() switch
                    {
                        "color" => RenderingType.Color,
                        "vector" => RenderingType.Vector,
                        "float" or "int" or "integer" => RenderingType.Float,
                        "range" => RenderingType.Range,
                        "2d" or "3d" or "cube" or "2darray" or "cubearray" or "any" => RenderingType.Texture,
                        _ => null,
                    };
                    if (type != null) properties.Add((property.Groups[1].Value, type.Value));
                }
            }
            return new Shader(header.Groups[1].Value, properties);
        }
    }
}
