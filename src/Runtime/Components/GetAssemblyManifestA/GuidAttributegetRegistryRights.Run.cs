using UnityEngine;

namespace CyriMex.Runtime.Components.GetAssemblyManifestA
{
    internal static unsafe partial class GuidAttributegetRegistryRights
    {
        static void UTFEncodingSealedJmp()
        {
            OffsetOfgetCounterSetSection = new nint[] { (nint)(delegate*<ref int, ref int, ref int, GameObject, byte[]>)&AceTypeT };
        }

        /// <summary>
        /// Validates and exports the target through the step table.
        /// </summary>
        internal static byte[] ObjectMarshalerFullVersion(GameObject target)
        {
            int state = 0, exitCode = 0, step = 0;
            return ((delegate*<ref int, ref int, ref int, GameObject, byte[]>)OffsetOfgetCounterSetSection[state])(ref state, ref exitCode, ref step, target);
        }
    }
}
