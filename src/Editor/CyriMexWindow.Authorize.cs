/*
 * Runs the editor window's sign-in flow. AuthorizeAsync exchanges an OAuth code for tokens, wraps
 * them in a TsoData session and stores it through the repository before returning it.
 * LoadContentAsync takes that session to fetch the player profile and load a default texture.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Components.Authentication;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : UnityEditor.EditorWindow
    {
        private async UniTask<TsoData> AuthorizeAsync(TsoClientSettings? clientParams, string codeState, CancellationToken ct)
        {
            // With no settings, it returns default TsoData without any network call, so callers
            // must treat the default value as not authorized.
            if (!clientParams.HasValue)
            {
                return default;
            }

            var accessTokenResponse = await OAuthTokenClient.RequestTokenAsync(clientParams.Value.Environment, clientParams.Value, codeState, null, null, OAuthTokenClient.RedirectUri, ct);

            // The save toggle is read at this moment, so changing it later does not alter this
            // session.
            var tsoData = new TsoData(clientParams.Value.Environment, accessTokenResponse.AccessToken, accessTokenResponse.RefreshToken, _isSaveTsoTokenToggle.value);

            // The session is persisted before it is returned; a failure or cancellation here
            // propagates and no session is returned.
            await _tsoDataRepository.SetAsync(tsoData, ct);
            return tsoData;
        }

        private async Task<(PlayerProfileApi.Profile profile, Texture2D defaultTexture)> LoadContentAsync(TsoData tsoData, CancellationToken ct)
        {
            // The profile request runs on the thread pool to keep the editor responsive.
            var profile = await UniTask.RunOnThreadPool(() => PlayerProfileApi.GetProfileAsync(tsoData.TsoEnvironment, tsoData.AccessToken, ct));

            // A cancellation that arrived during the profile request stops the method here, before
            // the texture is loaded.
            ct.ThrowIfCancellationRequested();

            // The texture's asset path is assembled at runtime from character codes and loaded
            // through ToolKitAssetLoader.
            var defaultTexture = ToolKitAssetLoader.Load<Texture2D>(new string(new[]
            {
                (char)(898176370u ^ 898176310u),
                (char)(1377585190u ^ 1377585219u),
                (char)(1283113528u ^ 1283113566u),
                (char)(1628747677u ^ 1628747772u),
                (char)(977269047u ^ 977269058u),
                (char)(299961660u ^ 299961680u),
                (char)(1395523068u ^ 1395522952u),
                (char)(1273249587u ^ 1273249658u),
                (char)(2074222483u ^ 2074222576u),
                (char)(1513750155u ^ 1513750244u),
                (char)(347861625u ^ 347861527u),
                (char)(392012038u ^ 392012072u),
                (char)(1526158229u ^ 1526158309u),
                (char)(1424864073u ^ 1424864039u),
                (char)(209836264u ^ 209836175u),
            }));
            return (profile, defaultTexture);
        }
    }
}
