// Stand-in for Unity's GameObject, Component, Transform, Behaviour and MonoBehaviour: a game object holds components and sits in a Transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models only the component list, whose first entry is the Transform made by the constructor,
    /// and the parent and child links between Transforms; unlike Unity's Transform, no position,
    /// rotation or scale is kept.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            foreach (var type in components) AddComponent(type);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here, while Unity also sends OnEnable or OnDisable to the
        /// behaviours that become active or inactive.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds the components named by [RequireComponent] first, when the object lacks them.
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException($"{componentType} is not a component type that can be added.", nameof(componentType));
            if (componentType == typeof(Transform) && components.Count > 0) return null;
            foreach (var require in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);
            // Unity calls Awake and OnEnable at once on a component added to an active game
            // object, but this stub only creates it.
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // This object and its descendants, depth first; inactive objects only when includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy) return;
            found.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children) Collect(child, includeInactive, found);
        }

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray()) DestroyImmediate(child.gameObject);
            transform.SetParent(null);
            foreach (var component in components.ToArray()) DestroyImmediate(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void OnDestroyed() => gameObject?.components.Remove(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            for (var t = newParent; t != null; t = t.parentTransform)
            {
                if (t != this) continue;
                Debug.LogError($"Cannot make \"{name}\" a child of its own descendant \"{newParent.name}\".");
                return;
            }
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it calls no OnEnable or OnDisable, as Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield now, then a step a frame in the editor loop (see Coroutine).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
    }
}
