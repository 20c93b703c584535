/*
 * Builds the settings editor window's UI Toolkit controls and wires their button handlers for
 * terms acceptance, the logged-in profile and OAuth code entry. Elements are looked up by name in
 * a root tree and stored in window fields shared with the window's other partial code. The
 * authorization handlers share one AuthenticateClosure. The authorize button fills it with client
 * parameters, authenticate hands off to it, and cancel clears it.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        /// <summary>
        /// GetWindow reuses an open instance of this window if one exists, otherwise creates one
        /// titled "Settings".
        /// </summary>
        [MenuItem("CyriMex/Window")]
        private static void Init()
        {
            GetWindow<CyriMexWindow>("Settings");
        }

        /// <summary>
        /// 利用規約に同意するまで。
        /// </summary>
        private void InitializeAcceptTermsElements(VisualElement root)
        {
            // Each name must exist under root; Q returns null when no element matches.
            _acceptTermsElements = root.Q<VisualElement>("accept_terms_content");
            _loginElements       = root.Q<VisualElement>("login_content");

            root.Q<Button>("show_terms_button").clicked += TsoSettings.Terms.Open;
            root.Q<Button>("accept_terms_button").clicked += AcceptTerms;
        }

        private void InitializeLoggedInElements(VisualElement root)
        {
            _loggedInElements = root.Q<VisualElement>("logged_in");

            _envText   = root.Q<TextElement>("env_value");
            _nameText  = root.Q<TextElement>("user_name_value");
            _tsoIdText = root.Q<TextElement>("user_id_value");
            _iconImage = root.Q<Image>("user_icon_image");

            // The environment row is hidden whenever this runs, whatever the selected environment.
            root.Q<VisualElement>("env_container").style.display = DisplayStyle.None;

            var logoutButton = root.Q<Button>("logout_button");
            // The lambda captures the button so the handler can act on the exact control that was
            // clicked.
            logoutButton.clicked += () => OnLogoutButtonClicked(logoutButton);
        }

        private void InitializeAuthorizationElements(Button pasteButton, Button authorizeButton, TextField codeStateField, Button authenticateButton, Button cancelButton, Label errorMessageLabel)
        {
            // This single instance keeps state between clicks, so the handlers below all read and
            // write the same fields.
            var closure = new AuthenticateClosure { owner = this, codeStateField = codeStateField, errorMessageLabel = errorMessageLabel, authenticateButton = authenticateButton, cancelButton = cancelButton };

            pasteButton.clicked += () => codeStateField.value = GUIUtility.systemCopyBuffer;

            codeStateField.RegisterValueChangedCallback(_ =>
            {
                // Authenticate stays usable only while the field holds text, including text pasted
                // from the clipboard.
                var hasCode = !string.IsNullOrEmpty(codeStateField.value);
                authenticateButton.SetEnabled(hasCode);
            });

            // The code text is read when the button is clicked, and the form stays disabled until
            // the closure's finally block re-enables it.
            authenticateButton.clicked += () =>
            {
                // Disabling first means no second authenticate can be clicked while this attempt
                // runs.
                SetEnabledToElements(false, codeStateField, authenticateButton, cancelButton);
                closure.OnAuthenticateClicked();
            };

            cancelButton.clicked += () =>
            {
                TransitionToLoggedOutScreen();
                errorMessageLabel.style.display = DisplayStyle.None;
                closure.oauthClientParams = null;
            };

            authorizeButton.clicked += () =>
            {
                // The environment is read when the button is clicked, so changing the enum
                // afterwards does not affect these parameters.
                closure.oauthClientParams = OAuthTokenClient.GetClientParams((TsoEnvironment)_envEnumField.value);
                ShowAfterAuthorization();
            };
        }

        private static void SetEnabledToElements(bool enabled, params VisualElement[] elements)
        {
            // Passing no elements leaves the loop with nothing to do.
            for (var i = 0; i < elements.Length; i++)
                elements[i].SetEnabled(enabled);
        }
    }
}
