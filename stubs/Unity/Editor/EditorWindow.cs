// Stand-in for Unity's EditorWindow (UnityEditor) and GUIContent: open windows, each with a UI Toolkit root built by its CreateGUI.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEngine
{
    // A window's title.
    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; }
    }
}

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> open = new List<EditorWindow>();

        // Stand-in only: the windows that are open, oldest first, for the host to show.
        public static IReadOnlyList<EditorWindow> openWindows => open;

        VisualElement root;

        public VisualElement rootVisualElement => root ??= new VisualElement { name = "rootVisualContainer" };
        public GUIContent titleContent { get; set; } = new GUIContent();
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }

        // The open window of type T, else a new one with the given title whose CreateGUI has run.
        public static T GetWindow<T>(string title) where T : EditorWindow
        {
            foreach (var window in open)
                if (window is T found && found != null) return found;
            var created = CreateInstance<T>();
            created.titleContent = new GUIContent(title ?? typeof(T).Name);
            open.Add(created);
            EditorMessages.Send(created, "CreateGUI");
            return created;
        }

        public void Close()
        {
            if (!open.Remove(this)) return;
            EditorMessages.Send(this, "OnDisable");
            EditorMessages.Send(this, "OnDestroy");
            DestroyImmediate(this);
        }
    }

    // Calls the methods the editor finds by name (CreateGUI, OnDisable, ...), public or private,
    // declared on the object's class or a base class. An exception is logged, as the editor does.
    internal static class EditorMessages
    {
        internal static bool Send(object target, string method)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found == null) continue;
                Invoke(found, target);
                return true;
            }
            return false;
        }

        internal static void Invoke(MethodInfo method, object target)
        {
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
