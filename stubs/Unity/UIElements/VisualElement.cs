// Stand-in for Unity's UI Toolkit element tree (UnityEngine.UIElements): VisualElement, its inline style, style sheets and queries.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex = 0, None = 1 }

    // A style value; an unset one holds default(T), which for DisplayStyle is Flex, as in Unity.
    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; }

        public T value { get; set; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> other) => EqualityComparer<T>.Default.Equals(value, other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
    }

    public class VisualElement
    {
        sealed class InlineStyle : IStyle
        {
            public StyleEnum<DisplayStyle> display { get; set; }
        }

        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<(Type type, Action<EventBase> callback)> callbacks = new List<(Type, Action<EventBase>)>();
        internal readonly List<StyleSheet> sheets = new List<StyleSheet>();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new InlineStyle();
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);

        public int childCount => children.Count;
        public VisualElement this[int index] => children[index];
        public IEnumerable<VisualElement> Children() => children.ToArray();

        public void Add(VisualElement child) => Insert(children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            child.parent?.Remove(child);
            children.Insert(Math.Min(index, children.Count), child);
            child.parent = this;
        }

        public void Remove(VisualElement child)
        {
            if (child == null || !children.Remove(child)) throw new ArgumentException("The element is not a child of this element.");
            child.parent = null;
        }

        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            callbacks.Add((typeof(TEventType), e => callback((TEventType)e)));
        }

        // Delivers the event to this element's callbacks, then bubbles it up through the ancestors.
        // A callback that throws is logged and the others still run, as in the editor.
        public void SendEvent(EventBase e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            e.target ??= this;
            for (var element = this; element != null; element = element.parent)
            {
                foreach (var (type, callback) in element.callbacks.ToArray())
                {
                    if (type != e.GetType()) continue;
                    try { callback(e); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }
    }

    // The style sheets attached to one element.
    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement element;

        internal VisualElementStyleSheetSet(VisualElement element) { this.element = element; }

        public int count => element.sheets.Count;
        public StyleSheet this[int index] => element.sheets[index];

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!element.sheets.Contains(styleSheet)) element.sheets.Add(styleSheet);
        }
    }

    // A .uss file; the stand-in keeps its text and does not lay anything out.
    public class StyleSheet : ScriptableObject
    {
        internal string text;
    }

    // The root that VisualTreeAsset.CloneTree returns.
    public class TemplateContainer : VisualElement
    {
    }

    public static class UQueryExtensions
    {
        // Depth-first, the element itself first: the first element of type T with the given name (any name when null or empty).
        public static T Q<T>(this VisualElement e, string name = null) where T : VisualElement
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            var found = Find<T>(e, name);
            if (found == null) StandInTrace.Write($"Q<{typeof(T).Name}>(\"{name}\") found no element under {e.GetType().Name} \"{e.name}\"");
            return found;
        }

        static T Find<T>(VisualElement e, string name) where T : VisualElement
        {
            if (e is T match && (string.IsNullOrEmpty(name) || e.name == name)) return match;
            for (var i = 0; i < e.childCount; i++)
            {
                var found = Find<T>(e[i], name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
