/*
 * Two nested closure classes hold the window and form elements that editor button handlers read
 * when they run as async void callbacks, so their fields must be assigned before a button fires.
 * The authenticate handler logs in with the pending client settings and the typed code, then
 * switches the window to the logged-in screen and clears the form. The logout handler loads the
 * stored data and revokes its access token.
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
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        private sealed partial class AuthenticateClosure
        {
            public CyriMexWindow owner;
            /// <summary>
            /// Nulled only after a successful login and screen change.
            /// </summary>
            public TsoClientSettings? oauthClientParams;
            public TextField codeStateField;
            public Label errorMessageLabel;
            public Button authenticateButton;
            public Button cancelButton;

            /// <summary>
            /// async void, so exceptions other than AuthenticationFailureException escape to the Unity
            /// synchronization context instead of any caller; the finally block still re-enables
            /// the form first.
            /// </summary>
            internal async void OnAuthenticateClicked()
            {
                try
                {
                    TsoData credential = await this.owner.LoginAsync(this.oauthClientParams, this.codeStateField.value, default(CancellationToken));
                    await this.owner.TransitionToLoggedInScreenAsync(credential, default(CancellationToken));
                    // Clearing happens only on success, so a failed attempt keeps the settings and
                    // typed code for a retry.
                    this.oauthClientParams = null;
                    this.codeStateField.value = string.Empty;
                    this.errorMessageLabel.style.display = DisplayStyle.None;
                    Debug.Log("[Virtual] ");
                }
                catch (AuthenticationFailureException)
                {
                    // Shows only the exception type, not its message.
                    this.errorMessageLabel.text = "Error: AuthenticationFailureException";
                    this.errorMessageLabel.style.display = DisplayStyle.Flex;
                }
                finally
                {
                    SetEnabledToElements(true, this.codeStateField, this.authenticateButton, this.cancelButton);
                }
            }
        }

        private sealed partial class LogoutClosure
        {
            public Button logoutButton;
            public CyriMexWindow owner;

            internal async void OnLogoutClicked()
            {
                TsoData data = await this.owner._tsoDataRepository.GetAsync(default(CancellationToken));
                // Nothing here catches errors or clears the stored data, and the window's screen
                // is left unchanged after revocation.
                await OAuthTokenClient.RevokeTokenAsync(data.TsoEnvironment, data.AccessToken, default(CancellationToken));
                Debug.Log("Logged out.");
            }
        }
    }
}
