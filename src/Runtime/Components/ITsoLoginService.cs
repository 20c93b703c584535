/*
 * Exposes the current login flag and a reactive property that notifies observers when it changes.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace CyriMex.Runtime.Components
{
    internal interface ITsoLoginService
    {
        bool HasLoggedIn { get; }
        IReadOnlyReactiveProperty<bool> OnChangedLoggedInStatus { get; }
    }
}
