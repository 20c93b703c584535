/*
 * Fetches the signed-in player's profile with its icon texture, and refreshes the stored OAuth
 * tokens before resetting the window's environment and token-saving controls and showing the
 * logged-out screen. The refresh path reads the repository, replaces both tokens, writes the data
 * back, and only then updates the UI fields.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;
using CyriMex.Runtime.Modules.TSO.Utilities;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        private static async Task<(PlayerProfileApi.Profile, Texture2D)> GetUserInfoWithIconAsync(TsoData tsoData, CancellationToken ct)
        {
            PlayerProfileApi.Profile userInfo = await PlayerProfileApi.GetProfileAsync(tsoData.TsoEnvironment, tsoData.AccessToken, ct);
            // The icon download must wait for the profile, because its source is the profile's
            // Icon value.
            Texture2D icon = await TextureDownloader.DownloadAsync(userInfo.Icon, ct);
            return (userInfo, icon);
        }

        private async UniTask TransitionToNotLoggedIn(CancellationToken ct)
        {
            TsoData tsoData = await this._tsoDataRepository.GetAsync(ct);
            // Without a refresh token there is nothing to refresh, so the fields stay
            // unchanged and the screen is not switched.
            if (!tsoData.IsRefreshTokenAvailable)
            {
                return;
            }

            OAuthToken token = await OAuthTokenClient.RefreshTokenAsync(tsoData.TsoEnvironment, tsoData.RefreshToken, ct);
            // The environment and the save-token flag carry over from the stored data; only the
            // two tokens are replaced.
            tsoData = new TsoData(tsoData.TsoEnvironment, token.AccessToken, token.RefreshToken, tsoData.IsSaveToken);
            await this._tsoDataRepository.SetAsync(tsoData, ct);

            this._envEnumField.value = tsoData.TsoEnvironment;
            this._isSaveTsoTokenToggle.value = tsoData.IsSaveToken;
            this.TransitionToLoggedOutScreen();
        }
    }
}
