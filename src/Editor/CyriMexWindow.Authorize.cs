namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : UnityEditor.EditorWindow
    {
        /// <summary>
        /// Exchanges the authorization code for tokens and stores the resulting session. Returns
        /// default without any service call or storage when no client parameters are supplied.
        /// </summary>
        private async Cysharp.Threading.Tasks.UniTask<global::CyriMex.Runtime.Common.TsoData> AuthorizeAsync(System.Nullable<global::CyriMex.Runtime.Components.Authentication.TsoClientSettings> clientParams, string codeState, System.Threading.CancellationToken ct)
        {
            if (!clientParams.HasValue)
            {
                return default;
            }

            var accessTokenResponse = await global::CyriMex.Runtime.Modules.TSO.OAuthTokenClient.RequestTokenAsync(clientParams.Value.Environment, clientParams.Value, codeState, null, null, global::CyriMex.Runtime.Modules.TSO.OAuthTokenClient.RedirectUri, ct);

            var parameters = clientParams.Value;
            // The toggle value is captured at sign-in time, so the stored session records whether
            // tokens should be remembered.
            var user = new global::CyriMex.Runtime.Common.TsoData(parameters.Environment, accessTokenResponse.AccessToken, accessTokenResponse.RefreshToken, _isSaveTsoTokenToggle.value);

            // The session is persisted before it is returned; a failure or cancellation here
            // propagates and no user is returned.
            await _tsoDataRepository.SetAsync(user, ct);
            return user;
        }

        private async System.Threading.Tasks.Task<(global::CyriMex.Runtime.Components.PlayerProfileApi.Profile textMenu, UnityEngine.Texture2D contentTexture)> LoadContentAsync(global::CyriMex.Runtime.Common.TsoData tsoData, System.Threading.CancellationToken ct)
        {
            // The asset load runs on the thread pool to keep the editor responsive.
            var assetLoad = await Cysharp.Threading.Tasks.UniTask.RunOnThreadPool(() => global::CyriMex.Runtime.Components.PlayerProfileApi.GetProfileAsync(tsoData.TsoEnvironment, tsoData.AccessToken, ct));

            // Cancellation is checked again after returning, before the texture load uses the
            // result.
            ct.ThrowIfCancellationRequested();

            var defaultTexture = global::CyriMex.Runtime.Modules.TSO.ToolKitAssetLoader.Load<UnityEngine.Texture2D>(new string(new[]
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
            return (assetLoad, defaultTexture);
        }
    }
}
