using UnityEngine;
using VCI;

namespace CyriMex.Runtime.Modules.TSO.DispatchReplyMessageTokenizerStringBlock
{
    internal enum SearchOptiongetClaims
    {
        GetAppIdQueueEnumerator
    }

    /// <summary>
    /// Three members with implicit values 0, 1 and 2, so reordering them changes those values.
    /// </summary>
    internal enum TOKENPRIMARYGROUPTOKENSTATISTICS
    {
        ITypeCompTokenSessionId,
        OriginalIssuerTokenBasedSetEnumerator,
        LoadHintCurrentSize
    }
}
