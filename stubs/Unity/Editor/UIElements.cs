// Stand-in for Unity's editor-only UI Toolkit fields (UnityEditor.UIElements): ObjectField and PropertyField.
using System;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.UIElements
{
    public class ObjectField : BaseField<Object>
    {
        public ObjectField() : this(null) { }

        public ObjectField(string label) : base(label) { }

        public Type objectType { get; set; } = typeof(Object);
    }

    // Shows the serialized field named by bindingPath once the inspector binds it (see Selection).
    public class PropertyField : VisualElement
    {
        public string bindingPath { get; set; }
    }
}
