/*
 * Builds and switches the sign-in panels of an editor window. InitializeLoggedOutElements looks up
 * named UI Toolkit elements under a root and stores them in fields. It then wires a login button
 * that opens an OAuth authorize URL for the environment picked in an enum field, and hands the
 * code field and its buttons to InitializeAuthorizationElements. The Show methods only flip
 * DisplayStyle on those stored elements, so they rely on the fields being assigned first.
 * AcceptTerms records consent in preferences, and SetupIcon tints the window icon to match the
 * editor skin.
 */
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
        /// <summary>
        /// 利用規約への同意UI
        /// </summary>
        private VisualElement _acceptTermsElements;

        /// <summary>
        /// ログインボタンへのUI
        /// </summary>
        private VisualElement _loginElements;

        /// <summary>
        /// ログインしていない時のUI
        /// </summary>
        private VisualElement _loggedOutElements;

        /// <summary>
        /// 接続先の環境を選択するUI
        /// </summary>
        private EnumField _envEnumField;

        /// <summary>
        /// _tsoDataを保存するチェックボックスのUI
        /// </summary>
        private Toggle _isSaveTsoTokenToggle;

        /// <summary>
        /// MibeFen VR SDKのAPIKeyに対して、未認証の状態のUI
        /// </summary>
        private VisualElement _beforeAuthorizationElement;

        /// <summary>
        /// 認証後に表示するUI
        /// </summary>
        private VisualElement _afterAuthorizationElement;

        /// <summary>
        /// ログインしている時のUI
        /// </summary>
        private VisualElement _loggedInElements;

        /// <summary>
        /// MibeFen VR SDKのAPIサーバに対して、認証できた環境を文字列で表現したUI
        /// </summary>
        private TextElement _envText;

        /// <summary>
        /// MibeFen VR SDKのAPIサーバに対して、認証できたアカウントのユーザー名をUIに表示する
        /// </summary>
        private TextElement _nameText;

        /// <summary>
        /// MibeFen VR SDKのAPIサーバに対して、認証できたアカウントのトークン番号を数値で表現したUI
        /// </summary>
        private TextElement _tsoIdText;

        /// <summary>
        /// MibeFen VR SDKのAPIサーバに対して、認証できたアカウントの現在のアイコンを取得し表示する
        /// </summary>
        private Image _iconImage;

        /// <summary>
        /// 利用規約を隠し、ログインボタンを表示する
        /// </summary>
        private void ShowLoginElements()
        {
            // Exactly one of the two panels is visible at a time; ShowAcceptTermsElements sets the
            // reverse pair.
            _acceptTermsElements.style.display = DisplayStyle.None;
            _loginElements.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// 利用規約を表示し、ログインボタンを隠す
        /// </summary>
        private void ShowAcceptTermsElements()
        {
            // Mirror of ShowLoginElements: both fields must already hold elements, or the style
            // access throws a NullReferenceException.
            _acceptTermsElements.style.display = DisplayStyle.Flex;
            _loginElements.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// ログインメニューのUI
        /// </summary>
        internal void InitializeLoggedOutElements(VisualElement root)
        {
            // Q returns null when no element under root has this name, so a renamed element in the
            // layout only fails later, when a Show method touches this field.
            _loggedOutElements = root.Q<VisualElement>(unchecked(new string(new[]
            {
                (char)(615321174u ^ 615321146u), (char)(21800512u ^ 21800495u), (char)(1886493361u ^ 1886493398u),
                (char)(580872711u ^ 580872800u), (char)(974744022u ^ 974743987u), (char)(1225211918u ^ 1225212010u),
                (char)(569918176u ^ 569918143u), (char)(2135048610u ^ 2135048653u), (char)(1724688560u ^ 1724688581u),
                (char)(350959472u ^ 350959364u),
            })));

            // The chosen value is read on every login click, not here, so changing the selection
            // before clicking changes which client parameters are used.
            _envEnumField = root.Q<EnumField>(unchecked(new string(new[]
            {
                (char)(2027073350u ^ 2027073315u), (char)(1744171507u ^ 1744171421u), (char)(159134328u ^ 159134222u),
            })));
            // The field is forced visible whatever the layout declares, so the environment can
            // always be chosen before login.
            _envEnumField.style.display = DisplayStyle.Flex;

            // Only stored in a field here; the toggle's value is read elsewhere in the class.
            _isSaveTsoTokenToggle = root.Q<Toggle>(unchecked(new string(new[]
            {
                (char)(1028166985u ^ 1028166970u), (char)(1839197406u ^ 1839197375u), (char)(918441546u ^ 918441532u),
                (char)(1885900238u ^ 1885900203u), (char)(2123575939u ^ 2123576028u), (char)(1065046905u ^ 1065046797u),
                (char)(1612741232u ^ 1612741123u), (char)(191422756u ^ 191422795u), (char)(1506533865u ^ 1506533814u),
                (char)(2145426u ^ 2145510u), (char)(1225736280u ^ 1225736247u), (char)(1274339743u ^ 1274339828u),
                (char)(1656023043u ^ 1656023142u), (char)(251527388u ^ 251527346u),
            })));

            // Kept in a local and passed to InitializeAuthorizationElements, which becomes the
            // only holder of this label after this method returns.
            var errorMessageLabel = root.Q<Label>(unchecked(new string(new[]
            {
                (char)(134950828u ^ 134950857u), (char)(1999283286u ^ 1999283236u), (char)(1503581726u ^ 1503581804u),
                (char)(1995244195u ^ 1995244236u), (char)(412758723u ^ 412758705u), (char)(1824294982u ^ 1824294937u),
                (char)(412199243u ^ 412199206u), (char)(904614255u ^ 904614154u), (char)(466378618u ^ 466378505u),
                (char)(924203828u ^ 924203847u), (char)(54317824u ^ 54317921u), (char)(666098306u ^ 666098405u),
                (char)(1823192251u ^ 1823192286u),
            })));
            // Made visible from the start; what text it shows is left to
            // InitializeAuthorizationElements.
            errorMessageLabel.style.display = DisplayStyle.Flex;

            // This panel and the one below are toggled as a pair by ShowBeforeAuthorization and
            // ShowAfterAuthorization.
            _beforeAuthorizationElement = root.Q<VisualElement>(unchecked(new string(new[]
            {
                (char)(1939615752u ^ 1939615850u), (char)(165772823u ^ 165772914u), (char)(328689100u ^ 328689066u),
                (char)(1139466380u ^ 1139466467u), (char)(1496336155u ^ 1496336233u), (char)(1949075478u ^ 1949075571u),
                (char)(980634206u ^ 980634113u), (char)(687350305u ^ 687350336u), (char)(13717581u ^ 13717560u),
                (char)(1937148209u ^ 1937148229u), (char)(1261959485u ^ 1261959509u), (char)(1217482776u ^ 1217482871u),
                (char)(471938519u ^ 471938469u), (char)(1181711580u ^ 1181711541u), (char)(958678056u ^ 958678098u),
                (char)(2027032403u ^ 2027032370u), (char)(1439922576u ^ 1439922660u), (char)(1054047561u ^ 1054047520u),
                (char)(601153660u ^ 601153555u), (char)(2146060068u ^ 2146060106u),
            })));
            // Like the panel above, this must resolve to an element, or both Show methods throw
            // when they set its display.
            _afterAuthorizationElement = root.Q<VisualElement>(unchecked(new string(new[]
            {
                (char)(1525596891u ^ 1525596858u), (char)(964620422u ^ 964620512u), (char)(425982835u ^ 425982727u),
                (char)(642184197u ^ 642184288u), (char)(1783324493u ^ 1783324479u), (char)(1933990390u ^ 1933990313u),
                (char)(363627053u ^ 363627084u), (char)(882094574u ^ 882094491u), (char)(797613189u ^ 797613297u),
                (char)(1858945208u ^ 1858945232u), (char)(1044768486u ^ 1044768393u), (char)(1338524516u ^ 1338524438u),
                (char)(809702736u ^ 809702713u), (char)(1289765912u ^ 1289765986u), (char)(1068942468u ^ 1068942565u),
                (char)(176693242u ^ 176693134u), (char)(777982850u ^ 777982955u), (char)(2030463302u ^ 2030463273u),
                (char)(1342877613u ^ 1342877635u),
            })));

            // Passed on to InitializeAuthorizationElements as well as wired here, so it can have
            // more than one clicked handler.
            var loginButton = root.Q<Button>(unchecked(new string(new[]
            {
                (char)(1038260743u ^ 1038260843u), (char)(1076209751u ^ 1076209720u), (char)(999332627u ^ 999332724u),
                (char)(1393393603u ^ 1393393578u), (char)(643291315u ^ 643291357u), (char)(330024135u ^ 330024088u),
                (char)(1957686303u ^ 1957686397u), (char)(1409378954u ^ 1409379071u), (char)(950543845u ^ 950543761u),
                (char)(276928042u ^ 276928094u), (char)(817909365u ^ 817909274u), (char)(634191846u ^ 634191752u),
            })));

            // Nullable struct captured by the click lambda below. It stays null until the first
            // click, and each later click overwrites it, so it always holds the parameters for the
            // most recently clicked environment.
            TsoClientSettings? oauthClientParams = null;

            // Each call to this method adds another handler, so initializing twice on the same
            // root would open the browser twice per click.
            loginButton.clicked += () =>
            {
                // The cast from the field's Enum value to TsoEnvironment throws
                // InvalidCastException if the field was set up with a different enum type.
                oauthClientParams = OAuthTokenClient.GetClientParams((TsoEnvironment)_envEnumField.value);
                // Value is safe to read here because the line above has just assigned it.
                // Application.OpenURL hands the URL to the system browser and returns without
                // waiting for the user.
                Application.OpenURL(OAuthTokenClient.GetAuthorizeUrl(oauthClientParams.Value));
            };

            // Text field where the user enters what the browser flow returns; it is handed to
            // InitializeAuthorizationElements together with the buttons.
            var codeStateField = root.Q<TextField>(unchecked(new string(new[]
            {
                (char)(510873297u ^ 510873253u), (char)(578053651u ^ 578053728u), (char)(1517340417u ^ 1517340526u),
                (char)(114690750u ^ 114690785u), (char)(1077962052u ^ 1077962023u), (char)(2097957642u ^ 2097957733u),
                (char)(1281046486u ^ 1281046450u), (char)(401566149u ^ 401566112u), (char)(1280540906u ^ 1280540853u),
                (char)(302757641u ^ 302757754u), (char)(1787002842u ^ 1787002798u), (char)(603552110u ^ 603552015u),
                (char)(1740800355u ^ 1740800279u), (char)(1753064352u ^ 1753064389u),
            })));

            // Looked up by a literal name, unlike the elements above; a null result is passed on
            // unchanged.
            var authenticateButton = root.Q<Button>("authenticate_button");

            // Like the authenticate button, this is only looked up and passed on; its click
            // behaviour is the empty handler below.
            var cancelButton = root.Q<Button>(unchecked(new string(new[]
            {
                (char)(495692762u ^ 495692729u), (char)(227565790u ^ 227565759u), (char)(407343310u ^ 407343264u),
                (char)(923965562u ^ 923965465u), (char)(1906627321u ^ 1906627228u), (char)(1759835310u ^ 1759835330u),
                (char)(240723283u ^ 240723212u), (char)(1426843458u ^ 1426843427u), (char)(232637823u ^ 232637706u),
                (char)(1142632990u ^ 1142633066u), (char)(1569896082u ^ 1569896186u), (char)(514007722u ^ 514007759u),
                (char)(753673032u ^ 753672998u), (char)(1418909640u ^ 1418909628u), (char)(1578879625u ^ 1578879712u),
                (char)(476885994u ^ 476885897u), (char)(1561635736u ^ 1561635833u), (char)(1026185329u ^ 1026185221u),
                (char)(784696650u ^ 784696611u), (char)(390340213u ^ 390340122u), (char)(639367108u ^ 639367082u),
                (char)(1801303179u ^ 1801303252u), (char)(1561069669u ^ 1561069575u), (char)(1908296248u ^ 1908296269u),
                (char)(1801169309u ^ 1801169385u), (char)(2033380440u ^ 2033380396u), (char)(525612206u ^ 525612225u),
                (char)(1919679172u ^ 1919679146u),
            })));

            // テキスト変更イベントを登録
            codeStateField.RegisterValueChangedCallback((evt) => Debug.LogWarning("value changed"));

            // The handler has an empty body, so clicking the button runs no code from this method.
            cancelButton.clicked += () =>
            {
            };

            // Runs last so that every element it receives has already been looked up; the paste
            // button is found inline by name at the call.
            InitializeAuthorizationElements(root.Q<Button>("paste_button"), loginButton, codeStateField, authenticateButton, cancelButton, errorMessageLabel);
        }

        /// <summary>
        /// Sets the terms-accepted flag in preferences and then refreshes the terms/login view.
        /// </summary>
        private void AcceptTerms()
        {
            // Persisted through TsoPreferences rather than held in the window, so the accepted
            // state is read from there by later checks.
            TsoPreferences.TermsOfService.IsAccepted = true;

            // 同意しているフラグが立っているのであれば、ログインを許可する
            UpdateTermsAndLoginView();
        }

        /// <summary>
        /// ログイン中で、未認証の状態のUIを表示する
        /// </summary>
        private void ShowBeforeAuthorization()
        {
            // Shows the logged-in container and hides the logged-out one. Within it, only the
            // not-yet-authorized panel is visible.
            _loggedInElements.style.display = DisplayStyle.Flex;
            _loggedOutElements.style.display = DisplayStyle.None;
            _beforeAuthorizationElement.style.display = DisplayStyle.Flex;
            _afterAuthorizationElement.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// ログイン中で、認証後の状態のUIを表示する
        /// </summary>
        private void ShowAfterAuthorization()
        {
            // Same outer state as ShowBeforeAuthorization; only the inner pair is swapped, so
            // calling one after the other moves between the two states.
            _loggedInElements.style.display = DisplayStyle.Flex;
            _loggedOutElements.style.display = DisplayStyle.None;
            _beforeAuthorizationElement.style.display = DisplayStyle.None;
            _afterAuthorizationElement.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// アイコン画像を読み込み、エディタのスキンに合わせた色で表示する
        /// </summary>
        private static void SetupIcon(VisualElement root)
        {
            // Static and given the root directly, so it uses no window fields and can run before
            // InitializeLoggedOutElements.
            var image = root.Q<Image>(unchecked(new string(new[]
            {
                (char)(477304618u ^ 477304646u), (char)(1318383630u ^ 1318383713u), (char)(1669341873u ^ 1669341910u),
                (char)(17970347u ^ 17970372u), (char)(1651269827u ^ 1651269788u), (char)(783249443u ^ 783249482u),
                (char)(1215955981u ^ 1215956064u), (char)(980319269u ^ 980319300u), (char)(1251863420u ^ 1251863323u),
                (char)(813048898u ^ 813048871u),
            })));

            // Loaded as a Texture2D through the module's asset loader; whatever it returns is
            // assigned to the image without a check.
            var texture = Runtime.Modules.TSO.ToolKitAssetLoader.Load<Texture2D>(unchecked(new string(new[]
            {
                (char)(932274194u ^ 932274270u), (char)(1659923235u ^ 1659923276u), (char)(1430279108u ^ 1430279075u),
                (char)(1380659663u ^ 1380659616u), (char)(1222758317u ^ 1222758275u), (char)(483851929u ^ 483852009u),
                (char)(358585632u ^ 358585678u), (char)(348100356u ^ 348100451u),
            })));

            // The image element draws this texture; it is not copied into a new asset.
            image.image = texture;
            // isProSkin is true for the dark editor skin, so the icon is tinted white on dark and
            // black on light to stay visible.
            image.tintColor = EditorGUIUtility.isProSkin ? Color.white : Color.black;
        }
    }
}
