/*
 * Exchanges an authorization code for an OAuth token pair and stores it as TsoData through
 * _tsoDataRepository. Logout revokes the stored access token and saves a record with both tokens
 * cleared.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Components.Authentication;
using CyriMex.Runtime.Modules;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        private async UniTask<TsoData> LoginAsync(TsoClientSettings? clientParams, string codeState, CancellationToken ct)
        {
            // A null settings value fails here, before any network request is made.
            if (!clientParams.HasValue)
            {
                throw new ArgumentException("Client parameters are required.");
            }

            string codeVerifier = null;
            string redirectUri = OAuthTokenClient.RedirectUri;
            var oauthToken = await OAuthTokenClient.RequestTokenAsync(clientParams.Value.Environment, clientParams.Value, codeState, null, codeVerifier, redirectUri, ct);
            // The save toggle is read at login time, so its current value is the one stored in the
            // record.
            TsoData tsoData = new TsoData(clientParams.Value.Environment, oauthToken.AccessToken, oauthToken.RefreshToken, _isSaveTsoTokenToggle.value);
            await _tsoDataRepository.SetAsync(tsoData, ct);
            return tsoData;
        }

        private async void OnLogoutButtonClicked(Button logoutButton)
        {
            // Disabling the button stops a second logout from starting while this one is still
            // running.
            logoutButton.SetEnabled(false);

            try
            {
                TsoData tsoData = await _tsoDataRepository.GetAsync();
                await OAuthTokenClient.RevokeTokenAsync(tsoData.TsoEnvironment, tsoData.AccessToken, default);
                // The environment and the save flag are kept, and only the two tokens are set to
                // null.
                await _tsoDataRepository.SetAsync(new TsoData(tsoData.TsoEnvironment, null, null, tsoData.IsSaveToken), default);
                UnityEngine.Debug.Log("Hit JDA");
            }
            finally
            {
                // This runs even when fetching, revoking or saving throws, so the window always
                // returns to the logged-out screen with the button enabled again.
                TransitionToLoggedOutScreen();
                logoutButton.SetEnabled(true);
            }
        }
    }
}
