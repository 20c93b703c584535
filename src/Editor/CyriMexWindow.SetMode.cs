/*
 * Switches the window to its logged-in view and fills in the environment, user ID, name and
 * picture from the user lookup. If the lookup or the filling fails, the exception is logged and
 * the window returns to the logged-out screen. A separate static class builds a five-character
 * string once, when the type is initialized.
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

namespace CyriMex.Editor
{
    internal sealed partial class CyriMexWindow : EditorWindow
    {
        private async UniTask SetMode(TsoData tsoData, CancellationToken ct)
        {
            // The logged-in panels are shown before the awaited lookup, so they are visible while
            // it runs.
            _loggedInElements.style.display = DisplayStyle.Flex;
            _loggedOutElements.style.display = DisplayStyle.None;

            try
            {
                var (user, userProfilePicture) = await GetUserInfoWithIconAsync(tsoData, ct);

                _envText.text = tsoData.TsoEnvironment.ToString();
                _tsoIdText.text = user.UserId.ToString();
                _nameText.text = user.Name;
                _iconImage.image = userProfilePicture;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                TransitionToLoggedOutScreen();
            }
        }
    }
}

namespace CyriMex.Runtime.Modules.TSO.Internal
{
    internal static class EncodedConstants
    {
        public static string Value;
        public const int First = 1;
        public const int Second = 2;
        public const int None = 0;

        static EncodedConstants()
        {
            // Each character is the XOR of two unsigned constants, cast to char. The static
            // constructor runs before Value is first read.
            Value = new string(new char[5] { (char)(54342991u ^ 54343038u), (char)(211137808u ^ 211137854u), (char)(411251758u ^ 411251740u), (char)(1378703953u ^ 1378703999u), (char)(615174303u ^ 615174319u) });
        }
    }
}
