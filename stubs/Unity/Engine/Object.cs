// Stand-in for Unity's UnityEngine.Object and ScriptableObject: the base of every asset, component and editor window.
using System;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public virtual string name { get; set; }

        // Unity's "fake null": a destroyed object compares equal to null.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        public static void Destroy(Object obj) => DestroyImmediate(obj);

        // A game object takes its components and children with it; a component leaves its game object.
        internal virtual void OnDestroyed() { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            return instance;
        }
    }
}
