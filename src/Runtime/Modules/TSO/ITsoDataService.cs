/*
 * Defines asynchronous loading and saving of TsoData, each cancellable through an optional token.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using CyriMex.Runtime.Common;

namespace CyriMex.Runtime.Modules.TSO
{
    internal interface ITsoDataService
    {
        UniTask<TsoData> GetAsync(CancellationToken ct = default);
        UniTask SetAsync(TsoData tsoData, CancellationToken ct = default);
    }
}
