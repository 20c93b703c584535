using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        /// <summary>
        /// Fetches the profile first, then downloads its icon, so the two calls always run in
        /// sequence. A cancel or failure in either call propagates, and no partial pair is
        /// returned.
        /// </summary>
        private static async Task<(TsoApi.Users.UserInfo, Texture2D)> GetUserInfoWithIconAsync(TsoData tsoData, CancellationToken ct)
        {
            TsoApi.Users.UserInfo userInfo = await TsoApi.Users.GetUserInfoAsync(tsoData.TsoEnvironment, tsoData.AccessToken, ct);
            Texture2D icon = await TsoImages.Downloader.DownloadTextureAsync(userInfo.Icon, ct);
            return (userInfo, icon);
        }

        private async UniTask TransitionToNotLoggedIn(CancellationToken ct)
        {
            TsoData tsoData = await this._tsoDataRepository.GetAsync(ct);
            // Without a valid access token there is nothing to refresh, so the fields stay
            // unchanged and the screen is not switched.
            if (!tsoData.IsValidAccessToken)
            {
                return;
            }

            OAuthToken token = await TsoOAuthClient.RefreshTokenAsync(tsoData.TsoEnvironment, tsoData.RefreshToken, ct);
            // Keeps the stored environment and save-token choice and swaps in only the renewed
            // token pair.
            tsoData = new TsoData(tsoData.TsoEnvironment, token.AccessToken, token.RefreshToken, tsoData.IsSaveToken);
            await this._tsoDataRepository.SetAsync(tsoData, ct);

            this._envEnumField.value = tsoData.TsoEnvironment;
            this._isSaveTsoTokenToggle.value = tsoData.IsSaveToken;
            this.TransitionToLoggedOutScreen();
        }
    }
}
