// Stand-in for Unity's UI Toolkit controls (UnityEngine.UIElements): TextElement, Label, Button, Image, BaseField, Toggle, TextField, EnumField.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        // Stand-in only: what a mouse click does. Raises clicked when the button is enabled in
        // its hierarchy and tells whether it did; a handler that throws is logged, as in the editor.
        public bool Click()
        {
            if (!enabledInHierarchy) return false;
            try { clicked?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public Color tintColor { get; set; } = Color.white;
    }

    // A field: an optional label element first, then its input; setting value to something new
    // sends a ChangeEvent that bubbles from the field.
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType current;

        protected BaseField(string label)
        {
            labelElement = new Label();
            this.label = label;
        }

        public Label labelElement { get; }

        public string label
        {
            get => labelElement.parent == this ? labelElement.text : null;
            set
            {
                labelElement.text = value ?? string.Empty;
                var shown = labelElement.parent == this;
                if (!string.IsNullOrEmpty(value) && !shown) Insert(0, labelElement);
                else if (string.IsNullOrEmpty(value) && shown) Remove(labelElement);
            }
        }

        public virtual TValueType value
        {
            get => current;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(current, value)) return;
                var previous = current;
                SetValueWithoutNotify(value);
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, current));
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => current = newValue;
    }

    public class Toggle : BaseField<bool>
    {
        // The text beside the check box.
        readonly Label textLabel = new Label();

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label) { Add(textLabel); }

        public string text
        {
            get => textLabel.text;
            set => textLabel.text = value;
        }
    }

    public class TextField : BaseField<string>
    {
        public TextField() : this(null) { }

        public TextField(string label) : base(label) { SetValueWithoutNotify(string.Empty); }
    }

    public class EnumField : BaseField<Enum>
    {
        public EnumField() : this(null) { }

        public EnumField(string label) : base(label) { }

        // Binds the field to the value's enum type and shows that value, without a ChangeEvent.
        public void Init(Enum defaultValue)
        {
            if (defaultValue == null) throw new ArgumentNullException(nameof(defaultValue));
            SetValueWithoutNotify(defaultValue);
        }
    }
}
