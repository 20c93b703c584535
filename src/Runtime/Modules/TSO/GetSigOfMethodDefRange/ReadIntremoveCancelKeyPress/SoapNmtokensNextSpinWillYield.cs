using System.Threading;
using Cysharp.Threading.Tasks;
using CyriMex.Runtime.Common;

namespace CyriMex.Runtime.Modules.TSO.GetSigOfMethodDefRange.ReadIntremoveCancelKeyPress
{
    /// <summary>
    /// Asynchronous read and save of TsoData. Both methods accept an optional cancellation token.
    /// </summary>
    internal interface SoapNmtokensNextSpinWillYield
    {
        UniTask<TsoData> GetAsync(CancellationToken ct = default);
        UniTask SetAsync(TsoData tsoData, CancellationToken ct = default);
    }
}
