// Stand-in for Unity's VisualTreeAsset (UnityEngine.UIElements): a .uxml file that CloneTree turns into a fresh element tree.
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEditor.UIElements;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        internal string uxml;

        // Builds a new tree from the file each time: one element per tag, by the tag's local name.
        public TemplateContainer CloneTree()
        {
            var root = new TemplateContainer();
            foreach (var element in XDocument.Parse(uxml).Root.Elements()) Build(element, root);
            return root;
        }

        static void Build(XElement xml, VisualElement parent)
        {
            var tag = xml.Name.LocalName;
            tag = tag.Substring(tag.LastIndexOf('.') + 1);
            // A Style tag is dropped here, unlike Unity, whose CloneTree attaches the sheet it
            // names.
            if (tag == "Style") return; // style sheets are attached by the code that clones the tree
            var element = Create(tag);
            if (element == null)
            {
                Debug.LogWarning($"UXML: no element type for <{xml.Name.LocalName}>; it is left out with its children.");
                return;
            }
            var type = (string)xml.Attribute("type");
            if (element is EnumField enumField && type != null) InitEnum(enumField, type, (string)xml.Attribute("value"));
            if (element is UnityEditor.UIElements.ObjectField objectField && type != null) objectField.objectType = LoadedTypes.Find(type) ?? objectField.objectType;
            foreach (var attribute in xml.Attributes()) Apply(element, attribute.Name.LocalName, attribute.Value);
            parent.Add(element);
            foreach (var child in xml.Elements()) Build(child, element);
        }

        static VisualElement Create(string tag)
        {
            switch (tag)
            {
                // ScrollView, Box and GroupBox become plain VisualElements here, unlike Unity,
                // which builds each as its own class.
                case "VisualElement": case "ScrollView": case "Box": case "GroupBox": return new VisualElement();
                case "TextElement": return new TextElement();
                case "Label": return new Label();
                case "Button": return new Button();
                case "Image": return new Image();
                case "Toggle": return new Toggle();
                case "TextField": return new TextField();
                case "EnumField": return new EnumField();
                case "ObjectField": return new ObjectField();
                case "PropertyField": return new PropertyField();
                default: return null;
            }
        }

        static void Apply(VisualElement element, string attribute, string value)
        {
            // Attributes not listed here, such as class, are ignored by this stub, while Unity
            // applies them.
            switch (attribute)
            {
                case "name": element.name = value; break;
                case "style": ApplyStyle(element, value); break;
                case "binding-path" when element is PropertyField propertyField: propertyField.bindingPath = value; break;
                case "text" when element is TextElement textElement: textElement.text = value; break;
                case "text" when element is Toggle toggle: toggle.text = value; break;
                case "value" when element is Toggle toggle: toggle.SetValueWithoutNotify(string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)); break;
                case "value" when element is TextField textField: textField.SetValueWithoutNotify(value); break;
                case "label": SetLabel(element, value); break;
            }
        }

        static void SetLabel(VisualElement element, string label)
        {
            switch (element)
            {
                case BaseField<bool> field: field.label = label; break;
                case BaseField<string> field: field.label = label; break;
                case BaseField<Enum> field: field.label = label; break;
                case BaseField<Object> field: field.label = label; break;
            }
        }

        // Inline style: only display is honoured.
        static void ApplyStyle(VisualElement element, string style)
        {
            foreach (var declaration in style.Split(';'))
            {
                var parts = declaration.Split(':');
                if (parts.Length != 2 || parts[0].Trim() != "display") continue;
                element.style.display = parts[1].Trim() == "none" ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        // The type attribute is "Namespace.Type, Assembly"; the value is a member name, else the enum's first member.
        static void InitEnum(EnumField field, string typeName, string member)
        {
            var type = LoadedTypes.Find(typeName);
            if (type == null || !type.IsEnum)
            {
                Debug.LogWarning($"UXML: EnumField type \"{typeName}\" is not an enum of a loaded assembly.");
                return;
            }
            var names = Enum.GetNames(type);
            var chosen = member != null && names.Contains(member) ? Enum.Parse(type, member) : Enum.GetValues(type).GetValue(0);
            field.Init((Enum)chosen);
        }
    }
}
