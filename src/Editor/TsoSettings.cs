using UnityEditor;
using UnityEngine;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO.Endpoints;

namespace CyriMex.Editor
{
    internal static class TsoSettings
    {
        internal static class Terms
        {
            /// <summary>
            /// Opens the service's terms of use in the browser.
            /// </summary>
            public static void Open()
            {
                Application.OpenURL(TsoEndpoints.GetBaseUrl(TsoEnvironment.Prod) + "/terms");
            }
        }
    }

    internal static class TsoPreferences
    {
        internal static class TermsOfService
        {
            private const string IsAcceptedKey = "CyriMex.TermsOfService.IsAccepted";

            /// <summary>
            /// Kept in EditorPrefs, so the acceptance outlives the window.
            /// </summary>
            public static bool IsAccepted
            {
                get => EditorPrefs.GetBool(IsAcceptedKey);
                set => EditorPrefs.SetBool(IsAcceptedKey, value);
            }
        }
    }
}
