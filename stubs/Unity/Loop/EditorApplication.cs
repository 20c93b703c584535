// Stand-in for Unity's editor application state (UnityEditor.EditorApplication, EditorSettings) and the editor's start-up attributes.
using System;
using UnityEngine;

namespace UnityEditor
{
    public static partial class EditorApplication
    {
        public delegate void CallbackFunction();

        // Called every frame of the editor loop (EditorHost) on the main thread.
        public static CallbackFunction update;

        // Never raised: the stand-in stays in edit mode.
#pragma warning disable CS0414
        public static event Action<PlayModeStateChange> playModeStateChanged;
#pragma warning restore CS0414

        // The stand-in is an editor that stays in edit mode and never compiles or imports.
        public static bool isPlaying => false;
        public static bool isPlayingOrWillChangePlaymode => false;
        public static bool isCompiling => false;
        public static bool isUpdating => false;

        internal static void InvokeUpdate()
        {
            var handlers = update;
            if (handlers == null) return;
            foreach (CallbackFunction handler in handlers.GetInvocationList())
            {
                try { handler(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // A restarted editor loop begins, like a reloaded domain, with no handlers.
        internal static void ClearHandlers()
        {
            update = null;
            playModeStateChanged = null;
        }
    }

    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public static class EditorSettings
    {
        public static bool enterPlayModeOptionsEnabled { get; set; }
        public static EnterPlayModeOptions enterPlayModeOptions { get; set; }
    }

    [Flags]
    public enum EnterPlayModeOptions { None = 0, DisableDomainReload = 1, DisableSceneReload = 2 }

    // The editor runs the class's static constructor when it loads the assembly.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    // The editor calls the static method when it loads the assembly.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InitializeOnLoadMethodAttribute : Attribute { }
}
