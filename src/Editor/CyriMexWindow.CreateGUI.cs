/*
 * Builds the sign-in editor window from a UXML tree and a stylesheet, wires its terms toggle,
 * environment selector, sign-in and sign-out buttons, and then checks the stored sign-in.
 * CreateGUI takes the shared TsoDataRepository first, runs the Initialize* setups, and only then
 * calls UpdateTermsAndLoginView, because that method looks up the same named elements. It then
 * awaits InitializeLoginStatusAsync, which reads the stored tokens, refreshes them if a refresh
 * token is available, saves the new pair and switches to the logged-in or logged-out region. The
 * display style of LoggedOutWrap and LoggedInWrap is the only record of sign-in state the view
 * code reads back.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;
using CyriMex.Runtime.Modules.TSO.Services;

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        /// <summary>
        /// Set once in CreateGUI. Every sign-in read, write and delete in this window goes through
        /// it.
        /// </summary>
        private TsoDataRepository _tsoDataRepository;

        /// <summary>
        /// Unity calls this when the window builds its UI. Being async void, the layout is built
        /// synchronously up to the first await, and the sign-in check completes later.
        /// </summary>
        public async void CreateGUI()
        {
            // The window shares the store that EditorTypeRegistration registers, so the inspectors see its sign-in.
            _tsoDataRepository = (TsoDataRepository)ServiceLocator.Resolve<ITsoDataService>();

            // Equal minimum and maximum sizes fix the window at 600 by 500.
            minSize = new Vector2(600, 500);
            maxSize = new Vector2(600, 500);

            // 各要素を追加
            var root = rootVisualElement;
            var visualTree =
                EditorGUIUtility.Load("CyriMex/Unity-Editor-Source~/CyriMex/UIElement/CyriMexWindow.uxml")
                    as VisualTreeAsset;
            // If the asset fails to load, the as cast gives null, and the null-forgiving operator
            // lets CloneTree throw a NullReferenceException here.
            var windowContents = visualTree!.CloneTree();
            root.Add(windowContents);

            var styleSheet =
                EditorGUIUtility.Load("CyriMex/Unity-Editor-Source~/CyriMex/UIElement/CyriMexWindow.uss")
                    as StyleSheet;
            var styleSheets = root.styleSheets;
            styleSheets.Add(styleSheet);

            // タイトルロゴをセットアップ
            InitializeLogo(root);

            // 各画面のセットアップ
            InitializeTermsContents(root);
            // These setups must run before UpdateTermsAndLoginView, which queries these regions by
            // name.
            InitializeLoggedOutContents(root);
            InitializeLoggedInContents(root);

            // 表示の初期化
            UpdateTermsAndLoginView();

            // ログイン状態を確認
            await InitializeLoginStatusAsync();
        }

        /// <summary>
        /// タイトルにロゴをセットアップ
        /// </summary>
        /// <param name="rootVisualElement"></param>
        static void InitializeLogo(VisualElement rootVisualElement)
        {
            SetupIcon(rootVisualElement);
        }

        /// <summary>
        /// 規約コンテンツをセットアップ
        /// </summary>
        /// <param name="root"></param>
        void InitializeTermsContents(VisualElement root)
        {
            InitializeAcceptTermsElements(root);

            var termsAgreeModelCheck = root.Q<Toggle>("TermsAgreeModelCheck");
            // The toggle's current value is read before the callback is registered, so it can be
            // reapplied afterwards.
            var initialTermsAgreeModelCheck = termsAgreeModelCheck.value;
            termsAgreeModelCheck.RegisterValueChangedCallback(e =>
                {
                    // トグルが変わったらラベルを変更
                    var label = "MibeFen を使ったモデルの利用規約（簡易版）に\n同意したものとします。";
                    termsAgreeModelCheck.Q<Label>().text = e.newValue ? label : "ALSEの場合のラベル";
                    UpdateTermsAndLoginView();
                }
            );
            // Assigning the value the toggle already holds sends no change event, so the label is
            // set directly on the next line instead.
            termsAgreeModelCheck.value = initialTermsAgreeModelCheck;
            termsAgreeModelCheck.Q<Label>().text = initialTermsAgreeModelCheck ? "TRUEの場合のラベル" : "ALSEの場合のラベル";
        }

        /// <summary>
        /// ログアウト状態のコンテンツをセットアップ
        /// </summary>
        /// <param name="root"></param>
        void InitializeLoggedOutContents(VisualElement root)
        {
            InitializeLoggedOutElements(root);

            var environmentField = root.Q<EnumField>("TsoEnvironmentSelector");
            // The field's own current value is passed back to Init, which keeps it as the selected
            // entry while binding the enum type.
            var initialTsoEnvironment = (TsoEnvironment)environmentField.value;
            environmentField.RegisterValueChangedCallback(e =>
                {
                    // トグルが変わったらラベルを変更
                    UpdateTermsAndLoginView();
                }
            );
            environmentField.Init(initialTsoEnvironment);

            var saveTokenToggle = root.Q<Toggle>("IsSaveTokenToggle");
            saveTokenToggle.text = "次回は自動的にログイン";
        }

        /// <summary>
        /// ログイン状態のコンテンツをセットアップ
        /// </summary>
        /// <param name="root"></param>
        void InitializeLoggedInContents(VisualElement root)
        {
            InitializeLoggedInElements(root);

            // MibeFen ログインボタン
            var openLoginUIButton = root.Q<Button>("MibeFenLoginUIButton");
            openLoginUIButton.clicked += () =>
            {
                // Builds the authorize URL from the client parameters for the environment a new
                // repository reports, and opens it in the system browser.
                var tsoUrl = OAuthTokenClient.GetAuthorizeUrl(OAuthTokenClient.GetClientParams(new TsoDataRepository().GetCurrentTsoEnvironment()));
                Application.OpenURL(tsoUrl);
            };

            // ログアウトボタン
            var logoutButton = root.Q<Button>("LogoutButton");
            // Forget lets the click handler return without awaiting the delete, so the logged-out
            // view appears only once the stored data is removed.
            logoutButton.clicked += () => { LogoutAsync().Forget(); };
        }


        /// <summary>
        /// 画面の表示を更新
        /// </summary>
        void UpdateTermsAndLoginView()
        {
            var rootElement = rootVisualElement;

            var modeCheck = rootElement.Q<Toggle>("TermsAgreeModelCheck");

            // 規約画面とログイン画面を切り替え
            var agreeTermsElement = rootElement.Q<VisualElement>("AgreeTermsRegion");
            var isAgreeTerms = modeCheck.value;
            // For example, a checked toggle hides AgreeTermsRegion, and an unchecked one shows it.
            agreeTermsElement.style.display = isAgreeTerms ? DisplayStyle.None : DisplayStyle.Flex;

            // ログイン画面は未ログインと、ログイン完了で切り替え
            var loggedOutElement = rootElement.Q<VisualElement>("LoggedOutWrap");
            var loggedInElement = rootElement.Q<VisualElement>("LoggedInWrap");
            // Only sign-in and sign-out switch the two (TransitionToLoggedInScreenAsync hides the
            // logged-out region), so the terms toggle keeps whichever of them they last showed.
            var isLoggedIn = loggedOutElement.style.display.value == DisplayStyle.None;
            // On the first call neither region has an inline display set, so its value is the
            // default Flex, isLoggedIn is false, and the logged-out region is shown.
            loggedOutElement.style.display = isLoggedIn ? DisplayStyle.None : DisplayStyle.Flex;
            loggedInElement.style.display = isLoggedIn ? DisplayStyle.Flex : DisplayStyle.None;

            // 規約への同意が保存されていればログインボタンを表示する
            if (TsoPreferences.TermsOfService.IsAccepted)
                ShowLoginElements();
            else
                ShowAcceptTermsElements();
        }


        /// <summary>
        /// ログイン状態を初期化
        /// </summary>
        async UniTask InitializeLoginStatusAsync(CancellationToken ct = default)
        {
            // Clears the cache so GetAsync reads the stored data again rather than a value held
            // from earlier.
            _tsoDataRepository.ResetCurrentTsoDataCache();
            var tsoData = await _tsoDataRepository.GetAsync(ct);

            var root = rootVisualElement;
            var agreeTermsToggle = root.Q<Toggle>("TermsAgreeModelCheck");

            // 規約同意状態をセットアップ
            agreeTermsToggle.value = tsoData.IsRefreshTokenAvailable;

            // 表示更新
            UpdateTermsAndLoginView();

            // いったん保存を解除
            var saveTokenToggle = root.Q<Toggle>("IsSaveTokenToggle");
            var isSaveToken = saveTokenToggle.value;
            // Rebuilds the data with the save flag taken from the toggle, keeping the refresh
            // token only when one is available.
            tsoData = new TsoData(tsoData.TsoEnvironment, tsoData.AccessToken, tsoData.IsRefreshTokenAvailable ? tsoData.RefreshToken : "",
                isSaveToken);

            // ログイン状態を更新
            if (tsoData.IsRefreshTokenAvailable)
            {
                // Trades the stored refresh token for a new access and refresh token pair in the
                // stored environment.
                var oauthToken = await OAuthTokenClient.RefreshTokenAsync(tsoData.TsoEnvironment, tsoData.RefreshToken, ct);
                tsoData = new TsoData(tsoData.TsoEnvironment, oauthToken.AccessToken, oauthToken.RefreshToken,
                    tsoData.IsSaveToken);
                // The new pair is saved before the authentication check, so the stored tokens are
                // the latest even when the view falls back to logged out.
                await _tsoDataRepository.SetAsync(tsoData, ct);

                // 自分のMibeFenIDを取得できない場合はログアウト状態の表示に変更
                if (!tsoData.IsAuthenticated)
                {
                    TransitionToLoggedOutScreen();
                    return;
                }

                // 自分のMibeFenIDを取得できる場合はログイン状態の表示に変更
                await TransitionToLoggedInScreenAsync(tsoData, ct);
            }
            else
            {
                // With no refresh token there is nothing to refresh, so the logged-out view is
                // shown without any network call.
                TransitionToLoggedOutScreen();
            }
        }

        /// <summary>
        /// ログアウトした状態へ遷移する処理
        /// </summary>
        async UniTask LogoutAsync(CancellationToken ct = default)
        {
            // The stored data is removed before the view changes, so a failed delete leaves the
            // logged-in region on screen.
            await _tsoDataRepository.DeleteAsync(ct);
            TransitionToLoggedOutScreen();
        }

        /// <summary>
        /// ログアウト状態の画面へ切り替え
        /// </summary>
        void TransitionToLoggedOutScreen()
        {
            var rootElement = rootVisualElement;
            
            // ログアウト画面に切り替え
            var loggedOutElement = rootElement.Q<VisualElement>("LoggedOutWrap");
            var loggedInElement = rootElement.Q<VisualElement>("LoggedInWrap");
            loggedOutElement.style.display = DisplayStyle.Flex;
            loggedInElement.style.display = DisplayStyle.None;
            // The login panels go back to their state before authorization, without the code entry.
            ShowBeforeAuthorization();
        }

        /// <summary>
        /// ログイン状態の画面へ切り替え
        /// </summary>
        async UniTask TransitionToLoggedInScreenAsync(TsoData tsoData, CancellationToken ct)
        {
            // The profile and its icon are awaited before the view changes, so the logged-in region
            // only appears once the image has been fetched.
            var (profile, iconTexture) = await GetUserInfoWithIconAsync(tsoData, ct);
            // The view is reached only after both fetches succeed. An exception from
            // GetUserInfoWithIconAsync leaves the previous region displayed.
            var root = rootVisualElement;

            var loggedOutElement = root.Q<VisualElement>("LoggedOutWrap");
            var loggedInElement = root.Q<VisualElement>("LoggedInWrap");
            loggedOutElement.style.display = DisplayStyle.None;
            loggedInElement.style.display = DisplayStyle.Flex;

            var tsoIcon = loggedInElement.Q<Image>("MibeFenIcon");
            var tsoNickname = loggedInElement.Q<Label>("MibeFenNickname");
            var tsoId = loggedInElement.Q<Label>("MibeFenID");

            tsoIcon.image = iconTexture;
            tsoNickname.text = profile.Name;
            // The user ID is shown with an @ prefix, so an ID of abc reads @abc.
            tsoId.text = "@" + profile.UserId;
        }
    }
}
#nullable enable
