/*
 * Lists the one saved TSO environment and the three item file types.
 */
using UnityEngine;
using VCI;

namespace CyriMex.Runtime.Modules.TSO
{
    internal enum SavedTsoEnvironment
    {
        Prod
    }

    internal enum TsoItemFileType
    {
        Vci,
        Vrm,
        Image
    }
}
