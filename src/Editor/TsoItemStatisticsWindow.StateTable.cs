/*
 * The statistics window's entry points all run through a table of function pointers, which the
 * static constructor fills and then uses once itself. Each entry point sets a starting index and
 * zeroes the status and aux counters. It then calls the table entry at that index, casting it back
 * to that entry's exact signature and passing its locals by reference so the step can fill them.
 * UpdateView and OnCopyButtonClicked make a second call at whatever index the first step left in
 * next. A cast that does not match an entry's signature goes unchecked through the raw pointer.
 */
using UnityEngine.UIElements;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Editor
{
    using unsafe WindowStep = delegate*<ref int, ref int, ref int, TsoItemStatisticsWindow, void>;
    using unsafe UpdateStep = delegate*<ref int, ref int, ref int, ref TsoItemStatisticsWindow, ref TsoItemStatistics, TsoItemDescriptor, void>;

    internal unsafe partial class TsoItemStatisticsWindow
    {
        /// <summary>
        /// Fills the step table; each step's next value is its index here.
        /// </summary>
        static TsoItemStatisticsWindow()
        {
            // An entry's position is its index, which the entry points below hard-code from 0 to
            // 8. Inserting or reordering entries shifts every one of them.
            StateTable = new System.IntPtr[]
            {
                (System.IntPtr)(delegate*<ref int, ref int, ref int, ref object, void>)&InitializeWindowName,
                (System.IntPtr)(delegate*<ref int, ref int, ref int, TsoItemDescriptor, void>)&OpenWithDescriptor,
                (System.IntPtr)(UpdateStep)(&SelectUpdateBranch),
                (System.IntPtr)(UpdateStep)(&ApplyStatistics),
                (System.IntPtr)(UpdateStep)(&ClearStatistics),
                (System.IntPtr)(delegate*<ref int, ref int, ref int, ref VisualElement, ref object, ref VisualTreeAsset, ref StyleSheet, ref VisualElementStyleSheetSet, TsoItemStatisticsWindow, void>)&BuildLayout,
                (System.IntPtr)(delegate*<ref int, ref int, ref int, TsoItemStatisticsWindow, ChangeEvent<UnityEngine.Object>, void>)&HandleTargetChanged,
                (System.IntPtr)(WindowStep)(&RefreshCurrentView),
                (System.IntPtr)(WindowStep)(&CheckHasPlainText),
                (System.IntPtr)(WindowStep)(&Finish),
                (System.IntPtr)(WindowStep)(&CopyPlainTextToClipboard)
            };
            int next = 0, status = 0, aux = 0;
            object buffer = null;
            ((delegate*<ref int, ref int, ref int, ref object, void>)StateTable[next])(ref next, ref status, ref aux, ref buffer);
        }

        /// <summary>
        /// Opens the statistics window for the descriptor.
        /// </summary>
        public static void ShowStatistics(TsoItemDescriptor descriptor)
        {
            int next = 1, status = 0, aux = 0;
            ((delegate*<ref int, ref int, ref int, TsoItemDescriptor, void>)StateTable[next])(ref next, ref status, ref aux, descriptor);
        }

        private static void UpdateView(TsoItemDescriptor descriptor)
        {
            int next = 2, status = 0, aux = 0;
            TsoItemStatisticsWindow window = null;
            TsoItemStatistics statistics = default;
            ((UpdateStep)StateTable[next])(ref next, ref status, ref aux, ref window, ref statistics, descriptor);
            ((UpdateStep)StateTable[next])(ref next, ref status, ref aux, ref window, ref statistics, descriptor);
        }

        public void CreateGUI()
        {
            int next = 5, status = 0, aux = 0;
            VisualElement root = null;
            object buffer = null;
            VisualTreeAsset treeAsset = null;
            StyleSheet styleSheet = null;
            VisualElementStyleSheetSet styleSheets = default;
            ((delegate*<ref int, ref int, ref int, ref VisualElement, ref object, ref VisualTreeAsset, ref StyleSheet, ref VisualElementStyleSheetSet, TsoItemStatisticsWindow, void>)StateTable[next])(ref next, ref status, ref aux, ref root, ref buffer, ref treeAsset, ref styleSheet, ref styleSheets, this);
        }

        private void OnTargetObjectChanged(ChangeEvent<UnityEngine.Object> changeEvent)
        {
            int next = 6, status = 0, aux = 0;
            ((delegate*<ref int, ref int, ref int, TsoItemStatisticsWindow, ChangeEvent<UnityEngine.Object>, void>)StateTable[next])(ref next, ref status, ref aux, this, changeEvent);
        }

        private void OnReloadButtonClicked()
        {
            int next = 7, status = 0, aux = 0;
            ((WindowStep)StateTable[next])(ref next, ref status, ref aux, this);
        }

        private void OnCopyButtonClicked()
        {
            int next = 8, status = 0, aux = 0;
            ((WindowStep)StateTable[next])(ref next, ref status, ref aux, this);
            ((WindowStep)StateTable[next])(ref next, ref status, ref aux, this);
        }
    }
}
