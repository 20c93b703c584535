/*
 * Export runs the single table entry, at index 0, with three zeroed counters passed by reference
 * and the target game object, and returns that entry's byte array.
 */
using UnityEngine;

namespace CyriMex.Runtime.Components
{
    internal static unsafe partial class VciItemExporter
    {
        static void InitializeStateTable()
        {
            // The table must be filled before Export, because Export reads StateTable[0] directly.
            StateTable = new nint[] { (nint)(delegate*<ref int, ref int, ref int, GameObject, byte[]>)&ValidateAndExport };
        }

        /// <summary>
        /// Validates and exports the target through the step table.
        /// </summary>
        internal static byte[] Export(GameObject target)
        {
            int state = 0, exitCode = 0, step = 0;
            return ((delegate*<ref int, ref int, ref int, GameObject, byte[]>)StateTable[state])(ref state, ref exitCode, ref step, target);
        }
    }
}
