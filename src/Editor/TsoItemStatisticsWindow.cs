/*
 * An editor window shows statistics for a TsoItemDescriptor that the user picks in an ObjectField,
 * and can copy a plain-text version of them to the clipboard. The work is split into static step
 * methods that all take the same ref int trio (next, status, aux) plus the window or working
 * values. Each step either writes status or, for a branch, writes next to pick an index for the
 * following step (3 or 4, 9 or 10). BuildLayout must run before any step that touches
 * _targetObjectField or _statisticsLabel, and InitializeWindowName must set WindowName before
 * GetWindow is called with it. The report text lives in the serialized richText and plainText
 * fields: ApplyStatistics fills them, ClearStatistics empties them and the copy step reads
 * plainText.
 */
using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using ObjectField = UnityEditor.UIElements.ObjectField;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    internal partial class TsoItemStatisticsWindow : UnityEditor.EditorWindow
    {
        /// <summary>
        /// Used as the title when GetWindow finds or opens the window. It stays null until
        /// InitializeWindowName has run.
        /// </summary>
        private static string WindowName;
        
        /// <summary>
        /// Serialized with the window, so the chosen descriptor is kept when Unity recreates the
        /// window. RefreshCurrentView reads it back from here.
        /// </summary>
        [SerializeField]
        private TsoItemDescriptor _itemDescriptor;
        
        /// <summary>
        /// Not serialized: both UI references are looked up again by name each time BuildLayout
        /// runs.
        /// </summary>
        private ObjectField _targetObjectField;
        private Label _statisticsLabel;
        
        /// <summary>
        /// Both report strings are serialized, so BuildLayout can put the last report back into a
        /// freshly built label without recomputing it.
        /// </summary>
        [SerializeField]
        private string richText;
        [SerializeField]
        private string plainText;

        private static System.IntPtr[] StateTable;

        /// <summary>
        /// Recomputes the view from the stored descriptor, which may be null, rather than from
        /// whatever the ObjectField currently shows.
        /// </summary>
        private static void RefreshCurrentView(ref int next, ref int status, ref int aux, TsoItemStatisticsWindow window)
        {
            UpdateView(window._itemDescriptor);
            status = 0;
        }

        /// <summary>
        /// The title is assembled from a character array and stored in the static field, so it is
        /// shared by every instance of the window.
        /// </summary>
        private static void InitializeWindowName(ref int next, ref int status, ref int aux, ref object buffer)
        {
            buffer = new char[]{  (char)(2011923474 ^ 2011923524),
	(char)(604741344 ^ 604741283),
	(char)(2024838419 ^ 2024838471),
	(char)(1299811015 ^ 1299810984),
	(char)(1767339789 ^ 1767339874),
	(char)(2013913344 ^ 2013913452),
	(char)(964379894 ^ 964379837),
	(char)(849570586 ^ 849570675),
	(char)(238244251 ^ 238244335),
	(char)(1107624086 ^ 1107624108),
	(char)(973460798 ^ 973460766),
	(char)(302843031 ^ 302843073),
	(char)(1669965031 ^ 1669964964),
	(char)(534395832 ^ 534395889),
	(char)(1020850555 ^ 1020850523),
	(char)(685346441 ^ 685372408),
	(char)(1601684276 ^ 1601653052),
	(char)(2029563042 ^ 2029571175),
	(char)(556870187 ^ 556888602) } ;
WindowName = new String((char[])buffer);
            status = 0;
        }

        /// <summary>
        /// Setting the field's value goes through the ObjectField, so the OnTargetObjectChanged
        /// callback registered in BuildLayout is raised, rather than writing _itemDescriptor
        /// directly.
        /// </summary>
        private static void OpenWithDescriptor(ref int next, ref int status, ref int aux, TsoItemDescriptor descriptor)
        {
            // GetWindow returns the open window of this type or creates one. On a new window the
            // field must already exist, so BuildLayout has to have run by this point.
            GetWindow<TsoItemStatisticsWindow>(WindowName)._targetObjectField.value = descriptor;
            status = 0;
        }

        /// <summary>
        /// The cloned tree has to be inside root before the Q lookups run, because each lookup
        /// searches root by element name. This step ends with status 2, where the other steps end
        /// with 0.
        /// </summary>
        private static void BuildLayout(ref int next, ref int status, ref int aux, ref VisualElement root, ref object buffer, ref VisualTreeAsset treeAsset, ref StyleSheet styleSheet, ref VisualElementStyleSheetSet styleSheets, TsoItemStatisticsWindow window)
        {
            root = new VisualElement();
            buffer = new char[]{  (char)(944582240 ^ 944582196),
	(char)(724450872 ^ 724450891),
	(char)(1463375648 ^ 1463375695),
	(char)(804656012 ^ 804656069),
	(char)(1466548798 ^ 1466548810),
	(char)(436944349 ^ 436944312),
	(char)(16672686 ^ 16672707),
	(char)(676275240 ^ 676275323),
	(char)(1430974176 ^ 1430974100),
	(char)(1398797246 ^ 1398797279),
	(char)(878511127 ^ 878511203),
	(char)(1811008332 ^ 1811008293),
	(char)(1329815065 ^ 1329815146),
	(char)(164807372 ^ 164807352),
	(char)(597513976 ^ 597513873),
	(char)(1525518843 ^ 1525518744),
	(char)(1225324331 ^ 1225324376),
	(char)(666217116 ^ 666217163),
	(char)(675611447 ^ 675611486),
	(char)(1732253510 ^ 1732253480),
	(char)(884446290 ^ 884446262),
	(char)(364433540 ^ 364433643),
	(char)(323966624 ^ 323966679),
	(char)(36749453 ^ 36749475),
	(char)(966879347 ^ 966879238),
	(char)(969295244 ^ 969295348),
	(char)(1081262501 ^ 1081262536),
	(char)(1396617883 ^ 1396617975) } ;
// The asset path comes from a character array turned into a string. The same buffer is reused for
// every name in this method.
treeAsset = ToolKitAssetLoader.Load<VisualTreeAsset>(new String((char[])buffer));
root.Add(treeAsset.CloneTree());
buffer = new char[]{  (char)(125736494 ^ 125736570),
	(char)(1509919713 ^ 1509919634),
	(char)(2073012449 ^ 2073012366),
	(char)(1261156666 ^ 1261156723),
	(char)(656282876 ^ 656282760),
	(char)(872355816 ^ 872355725),
	(char)(1868993226 ^ 1868993191),
	(char)(817963070 ^ 817963117),
	(char)(360083235 ^ 360083287),
	(char)(1586039922 ^ 1586039827),
	(char)(1799762813 ^ 1799762697),
	(char)(973895640 ^ 973895601),
	(char)(641456122 ^ 641456009),
	(char)(1930023132 ^ 1930023080),
	(char)(159782740 ^ 159782717),
	(char)(1284197262 ^ 1284197357),
	(char)(1966612783 ^ 1966612828),
	(char)(1126669797 ^ 1126669746),
	(char)(1477075255 ^ 1477075294),
	(char)(1457998368 ^ 1457998414),
	(char)(1764998447 ^ 1764998475),
	(char)(1411311118 ^ 1411311201),
	(char)(127531265 ^ 127531382),
	(char)(1780439064 ^ 1780439094),
	(char)(1817153416 ^ 1817153533),
	(char)(64708586 ^ 64708505),
	(char)(542231098 ^ 542231113) } ;
styleSheet = ToolKitAssetLoader.Load<StyleSheet>(new String((char[])buffer));
styleSheets = root.styleSheets;
// The style sheet is attached to root, so it styles only the elements cloned into root.
styleSheets.Add(styleSheet);
// Root becomes visible only once it is added here under the window's rootVisualElement.
window.rootVisualElement.Add(root);
            buffer = new char[]{  (char)(1183409291 ^ 1183409407),
	(char)(1033542353 ^ 1033542320),
	(char)(1801825840 ^ 1801825858),
	(char)(1065747099 ^ 1065747196),
	(char)(581620549 ^ 581620512),
	(char)(213272285 ^ 213272233),
	(char)(720719136 ^ 720719231),
	(char)(1973418847 ^ 1973418800),
	(char)(996762117 ^ 996762215),
	(char)(259030460 ^ 259030486),
	(char)(733664579 ^ 733664550),
	(char)(952605195 ^ 952605288),
	(char)(1407380024 ^ 1407380044),
	(char)(1460963784 ^ 1460963735),
	(char)(1491000713 ^ 1491000815),
	(char)(516307394 ^ 516307371),
	(char)(68381455 ^ 68381546),
	(char)(1730435201 ^ 1730435309),
	(char)(2068839383 ^ 2068839347) } ;
window._targetObjectField = root.Q<ObjectField>(new String((char[])buffer));
// Registering after the lookup means every later change of the field's value, including the one
// made by OpenWithDescriptor, reaches OnTargetObjectChanged.
window._targetObjectField.RegisterValueChangedCallback(window.OnTargetObjectChanged);
buffer = new char[]{  (char)(1306199275 ^ 1306199192),
	(char)(1650343877 ^ 1650343857),
	(char)(2078377447 ^ 2078377350),
	(char)(305618344 ^ 305618396),
	(char)(1631305302 ^ 1631305279),
	(char)(2077587549 ^ 2077587502),
	(char)(1881073104 ^ 1881073060),
	(char)(93299541 ^ 93299516),
	(char)(451668854 ^ 451668757),
	(char)(265878134 ^ 265878021),
	(char)(607294066 ^ 607293997),
	(char)(2054450837 ^ 2054450937),
	(char)(840121298 ^ 840121267),
	(char)(562328841 ^ 562328939),
	(char)(1872206460 ^ 1872206361),
	(char)(1581650075 ^ 1581650167) } ;
window._statisticsLabel = root.Q<Label>(new String((char[])buffer));
// Puts the last serialized rich report back in the new label, or an empty or null string if no
// report has been built yet.
window._statisticsLabel.text = window.richText;
buffer = new char[]{  (char)(630405750 ^ 630405653),
	(char)(893713056 ^ 893713103),
	(char)(581669940 ^ 581669956),
	(char)(442778544 ^ 442778569),
	(char)(222605761 ^ 222605726),
	(char)(1311296750 ^ 1311296666),
	(char)(797033722 ^ 797033621),
	(char)(700786174 ^ 700786081),
	(char)(1383471969 ^ 1383471874),
	(char)(1796782536 ^ 1796782500),
	(char)(590899484 ^ 590899573),
	(char)(40327391 ^ 40327343),
	(char)(878527427 ^ 878527393),
	(char)(454499037 ^ 454498994),
	(char)(514406928 ^ 514407025),
	(char)(1893382151 ^ 1893382261),
	(char)(207845371 ^ 207845279),
	(char)(1251032050 ^ 1251031981),
	(char)(805191905 ^ 805191811),
	(char)(1960989272 ^ 1960989229),
	(char)(569912933 ^ 569912849),
	(char)(912320267 ^ 912320383),
	(char)(1025755315 ^ 1025755356),
	(char)(1884596280 ^ 1884596310) } ;
// The two buttons are found by name, and their click handlers are added with += on each build.
root.Q<Button>(new String((char[])buffer)).clicked += window.OnCopyButtonClicked;
buffer = new char[]{  (char)(753160831 ^ 753160717),
	(char)(1947373186 ^ 1947373287),
	(char)(463802532 ^ 463802568),
	(char)(314917831 ^ 314917800),
	(char)(1888285135 ^ 1888285102),
	(char)(1438923456 ^ 1438923428),
	(char)(35762524 ^ 35762435),
	(char)(432148151 ^ 432148181),
	(char)(746707192 ^ 746707085),
	(char)(1368995708 ^ 1368995592),
	(char)(2099921850 ^ 2099921870),
	(char)(1388158383 ^ 1388158400),
	(char)(2144442669 ^ 2144442691) } ;
root.Q<Button>(new String((char[])buffer)).clicked += window.OnReloadButtonClicked;
            status = 2;
        }

        /// <summary>
        /// Stores the new descriptor on the window before updating, so a later RefreshCurrentView
        /// sees the same value.
        /// </summary>
        private static void HandleTargetChanged(ref int next, ref int status, ref int aux, TsoItemStatisticsWindow window, ChangeEvent<UnityEngine.Object> changeEvent)
        {
            // A null newValue casts to null, so clearing the field stores null and passes null on
            // to UpdateView.
            window._itemDescriptor = (TsoItemDescriptor) changeEvent.newValue;
            UpdateView(window._itemDescriptor);
            status = 0;
        }

        private static void CheckHasPlainText(ref int next, ref int status, ref int aux, TsoItemStatisticsWindow window)
        {
            // Branch only: status is left as it is. A null or empty plainText gives next = 9, and
            // any other text gives next = 10.
            next = (string.IsNullOrEmpty(window.plainText) ? 0 : 1) + 9;
        }

        /// <summary>
        /// Copies the plain report, not the rich one, to the system clipboard.
        /// </summary>
        private static void CopyPlainTextToClipboard(ref int next, ref int status, ref int aux, TsoItemStatisticsWindow window)
        {
            GUIUtility.systemCopyBuffer = window.plainText;
            status = 0;
        }

        /// <summary>
        /// All three are cleared together, so the label, the serialized rich text and the copy
        /// source never disagree. The statistics and descriptor parameters are not used here.
        /// </summary>
        private static void ClearStatistics(ref int next, ref int status, ref int aux, ref TsoItemStatisticsWindow window, ref TsoItemStatistics statistics, TsoItemDescriptor descriptor)
        {
            window.richText = string.Empty;
            window.plainText = string.Empty;
            window._statisticsLabel.text = string.Empty;
            status = 0;
        }

        /// <summary>
        /// Only reports status 0, with no other effect.
        /// </summary>
        private static void Finish(ref int next, ref int status, ref int aux, TsoItemStatisticsWindow window)
        {
            status = 0;
        }

        private static void SelectUpdateBranch(ref int next, ref int status, ref int aux, ref TsoItemStatisticsWindow window, ref TsoItemStatistics statistics, TsoItemDescriptor descriptor)
        {
            // Replaces the ref window with the open instance, or a new one, so the steps that
            // follow act on the window the user sees.
            window = GetWindow<TsoItemStatisticsWindow>(WindowName);
            // Branch only: a non-null descriptor gives next = 3 and a null one gives next = 4.
            next = (descriptor != null ? 0 : 1) + 3;
        }

        private static void ApplyStatistics(ref int next, ref int status, ref int aux, ref TsoItemStatisticsWindow window, ref TsoItemStatistics statistics, TsoItemDescriptor descriptor)
        {
            // Statistics are built once and then rendered twice, so both reports come from the
            // same data.
            statistics = TsoItemStatistics.FromDescriptor(descriptor);
            // The report made with true goes to richText and is the one shown in the label. The
            // one made with false goes to plainText, which the copy step puts on the clipboard.
            window.richText = statistics.ToReport(true);
            window.plainText = statistics.ToReport(false);
            window._statisticsLabel.text = window.richText;
            status = 0;
        }

    }
}
