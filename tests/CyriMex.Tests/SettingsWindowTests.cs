/*
 * Drives the settings window through sign-in, reopening, a refused code, the terms box and
 * sign-out, with the fixture's test service behind it. OpenWindow gives each test a fresh window
 * opened from its menu item. SignInThroughWindow walks the whole sign-in from an empty store: tick
 * the terms box, accept, log in, type the code read off the service's authorize page, then
 * authenticate. Each test then checks labels, shown panels and the stored sign-in.
 */
using CyriMex.Editor;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using UnityEditor;
using UnityEngine.UIElements;
using Xunit;
using static CyriMex.Tests.EditorFixture;

namespace CyriMex.Tests
{
    public class SettingsWindowTests
    {
        static VisualElement OpenWindow()
        {
            // Closing every window first lets the Single below find just the window this call
            // opened.
            EditorHost.Invoke(() => { foreach (var window in EditorWindow.openWindows.ToArray()) window.Close(); });
            EditorHost.Invoke(() => EditorApplication.ExecuteMenuItem("CyriMex/Window"));
            // Waits for the window's start-up work, such as refreshing a saved token, before its
            // elements are read.
            EditorHost.WaitIdle(TimeSpan.FromSeconds(10));
            return EditorHost.Invoke(() => EditorWindow.openWindows.OfType<CyriMexWindow>().Single().rootVisualElement);
        }

        // What the user reads off the authorize page that the login button opens.
        static string CodeFromAuthorizePage()
        {
            using var http = new HttpClient();
            var page = http.GetStringAsync(Service.Url + "/oauth/authorize?response_type=code&client_id=YOUR_APP_ID&redirect_uri=urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob").Result;
            // The code is taken to be the last line of the trimmed page.
            return page.Trim().Split('\n').Last().Trim();
        }

        static VisualElement SignInThroughWindow(string code = null)
        {
            // An empty store makes the window open signed out.
            Run(() => Store.DeleteAsync());
            var root = OpenWindow();
            // Setting value, not SetValueWithoutNotify, sends a ChangeEvent, so any value-changed
            // callback on the box runs.
            EditorHost.Invoke(() => root.Q<Toggle>("TermsAgreeModelCheck").value = true);
            Click(root, "accept_terms_button");
            Click(root, "login_button");
            EditorHost.Invoke(() => root.Q<TextField>("tso_code_state").value = code ?? CodeFromAuthorizePage());
            Click(root, "authenticate_button");
            return root;
        }

        [Fact]
        public void SignInShowsTheProfile()
        {
            var root = SignInThroughWindow();

            Assert.Equal("Test User", root.Q<Label>("MibeFenNickname").text);
            Assert.Equal("@1001", root.Q<Label>("MibeFenID").text);
            Assert.Equal(16, root.Q<Image>("MibeFenIcon").image.width);
            // The code field is expected to be cleared once sign-in succeeds.
            Assert.Equal("", root.Q<TextField>("tso_code_state").value);
            Assert.True(IsShown(root.Q<VisualElement>("LoggedInWrap")));
            Assert.False(IsShown(root.Q<VisualElement>("LoggedOutWrap")));
        }

        [Fact]
        public void ReopeningRefreshesTheSavedTokenAndShowsTheProfile()
        {
            SignInThroughWindow();
            var before = Run(() => Store.GetAsync());

            var root = OpenWindow();

            var after = Run(() => Store.GetAsync());
            // A changed refresh token shows that opening the window refreshed the saved sign-in.
            Assert.NotEqual(before.RefreshToken, after.RefreshToken);
            Assert.Equal("Test User", root.Q<Label>("MibeFenNickname").text);
            Assert.True(IsShown(root.Q<VisualElement>("LoggedInWrap")));
        }

        [Fact]
        public void WrongCodeIsShownInTheWindowAndCancelGoesBackToTheLoginButton()
        {
            var root = SignInThroughWindow("not-an-issued-code");

            Assert.Equal("Error: AuthenticationFailureException", root.Q<Label>("error_message").text);
            Assert.True(IsShown(root.Q<VisualElement>("LoggedOutWrap")));
            Assert.False(IsShown(root.Q<VisualElement>("LoggedInWrap")));
            Assert.False(Run(() => Store.GetAsync()).IsAuthenticated);

            // A retry disables the form while its request runs; the refusal enables it again.
            Assert.False(EditorHost.Invoke(() => root.Q<Button>("authenticate_button").Click() && root.Q<TextField>("tso_code_state").enabledSelf));
            EditorHost.WaitIdle(TimeSpan.FromSeconds(10));
            Assert.True(root.Q<TextField>("tso_code_state").enabledSelf);

            Click(root, "cancel_authentication_button");
            Assert.False(IsShown(root.Q<VisualElement>("after_authorization")));
        }

        [Fact]
        public void TheTermsBoxLeavesTheSignInPanelsAsSignInLeftThem()
        {
            Run(() => Store.DeleteAsync());
            // Clearing the stored acceptance makes the terms box start unticked.
            EditorHost.Invoke(() => TsoPreferences.TermsOfService.IsAccepted = false);
            var root = OpenWindow();

            // Accepting with the box unticked shows the login, not an empty profile.
            Click(root, "accept_terms_button");
            Assert.True(IsShown(root.Q<Button>("login_button")));
            Assert.False(IsShown(root.Q<VisualElement>("LoggedInWrap")));

            // Signed in with the box unticked, ticking it keeps the profile.
            Click(root, "login_button");
            EditorHost.Invoke(() => root.Q<TextField>("tso_code_state").value = CodeFromAuthorizePage());
            Click(root, "authenticate_button");
            // Ticking the box after sign-in must not bring back the logged-out panel.
            EditorHost.Invoke(() => root.Q<Toggle>("TermsAgreeModelCheck").value = true);
            Assert.True(IsShown(root.Q<VisualElement>("LoggedInWrap")));
            Assert.False(IsShown(root.Q<VisualElement>("LoggedOutWrap")));
        }

        [Fact]
        public void SignOutRevokesTheTokenAtTheService()
        {
            var root = SignInThroughWindow();
            var token = Run(() => Store.GetAsync()).AccessToken;

            Click(root, "logout_button");

            Assert.False(Run(() => Store.GetAsync()).IsAuthenticated);
            Assert.True(IsShown(root.Q<VisualElement>("LoggedOutWrap")));
            Assert.False(IsShown(root.Q<VisualElement>("after_authorization")));
            // A profile call with the old access token must now be refused by the service.
            Assert.ThrowsAny<Exception>(() => Run(() => PlayerProfileApi.GetProfileAsync(TsoEnvironment.Prod, token, default)));
        }
    }
}
