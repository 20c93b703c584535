// Stand-in for the VCI SDK's validator and editor exporter: it checks what an export needs and writes the
// object tree (names, components, meta, scripts) as JSON bytes; it does not rebuild the glTF exporter.
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

namespace VCI
{
    public class VciValidatorException : Exception
    {
        public VciValidatorException(string message) : base(message) { }
    }

    public static class VciValidator
    {
        public static void ValidateVciRequirements(GameObject target)
        {
            if (target == null) throw new VciValidatorException("No export target.");
            var vciObject = target.GetComponent<VCIObject>();
            if (vciObject == null) throw new VciValidatorException($"{target.name} has no VCIObject.");
            if (string.IsNullOrEmpty(vciObject.Meta?.title)) throw new VciValidatorException($"{target.name}: the VCI title is empty.");
        }
    }

    // The exporter is handed none here, so it needs no members.
    public interface IVciColliderLayerProvider
    {
    }

    public static class VciEditorExporter
    {
        public static byte[] Export(GameObject target, VRMShaders.ITextureSerializer textureSerializer, IVciColliderLayerProvider colliderLayerProvider)
        {
            var vciObject = target.GetComponent<VCIObject>();
            var json = new JsonObject
            {
                ["meta"] = new JsonObject { ["title"] = vciObject.Meta.title, ["version"] = vciObject.Meta.version, ["author"] = vciObject.Meta.author },
                ["scripts"] = new JsonArray(vciObject.Scripts.Select(s => (JsonNode)new JsonObject
                {
                    ["name"] = s.name, ["source"] = s.textAsset != null ? s.textAsset.text : s.source
                }).ToArray()),
                ["root"] = Node(target.transform)
            };
            return Encoding.UTF8.GetBytes(json.ToJsonString());
        }

        static JsonObject Node(Transform transform)
        {
            var children = new JsonArray();
            for (var i = 0; i < transform.childCount; i++) children.Add(Node(transform.GetChild(i)));
            return new JsonObject
            {
                ["name"] = transform.gameObject.name,
                ["components"] = new JsonArray(transform.gameObject.GetComponents<Component>().Select(c => (JsonNode)c.GetType().Name).ToArray()),
                ["children"] = children
            };
        }
    }
}

namespace VRMShaders
{
    // The exporter is handed none here, so it needs no members.
    public interface ITextureSerializer
    {
    }
}
