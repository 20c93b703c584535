/*
 * Checks a GameObject against VCI requirements, exports it to bytes and reports exit code 1. The
 * static constructor calls InitializeStateTable before the class is first used.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using VCI;

namespace CyriMex.Runtime.Components
{
    internal static partial class VciItemExporter
    {
        static nint[] StateTable;

        static byte[] ValidateAndExport(ref int state, ref int exitCode,
            ref int step,
            GameObject target)
        {
            // Validation comes before export, and exitCode is written only after Export returns,
            // so it stays unchanged if either call throws.
            VciValidator.ValidateVciRequirements(target);
            byte[] exported = VciEditorExporter.Export(target, null, null);
            exitCode = 1;
            return exported;
        }

        static VciItemExporter() => InitializeStateTable();
    }
}
