// Stand-in for Unity's JsonUtility: public and [SerializeField] fields, enums as numbers, nested [Serializable] types, arrays and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// ToJson walks the chosen fields into a System.Text.Json writer, and FromJson parses a
    /// document and overwrites the matching fields of a new instance.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            using var stream = new MemoryStream();
            var options = new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(stream, options)) WriteObject(writer, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        // Fields missing from the JSON keep the values the type's constructor gives them.
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}'.");
            JsonDocument document;
            try { document = JsonDocument.Parse(json ?? string.Empty); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, nameof(json), e); }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return ReadObject(document.RootElement, New(type), 0);
            }
        }

        // Base class fields first; public or [SerializeField], not static, readonly or [NonSerialized]; of a type JsonUtility writes.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Push(t);
            foreach (var t in chain)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && Supported(field.FieldType))
                        yield return field;
        }

        static bool Supported(Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && Supported(type.GetElementType());
            if (IsList(type)) return Supported(type.GetGenericArguments()[0]);
            // A field that holds a UnityEngine.Object is left out here, while Unity writes such a
            // reference as an instance ID.
            return !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (var field in Fields(obj.GetType()))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? string.Empty);
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type == typeof(ulong)) writer.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type.IsArray || IsList(type))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null) foreach (var item in (IList)value) WriteValue(writer, item, elementType, depth);
                writer.WriteEndArray();
            }
            else if (depth >= MaxDepth) writer.WriteNullValue();
            else WriteObject(writer, value ?? New(type), depth + 1);
        }

        static object ReadObject(JsonElement element, object target, int depth)
        {
            foreach (var field in Fields(target.GetType()))
                if (element.TryGetProperty(field.Name, out var value))
                    field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target), depth));
            return target;
        }

        // A value of the wrong kind leaves the field as it was.
        static object ReadValue(JsonElement value, Type type, object current, int depth)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String when type == typeof(string):
                    return value.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return type == typeof(bool) ? value.GetBoolean() : current;
                case JsonValueKind.Number when type.IsEnum:
                    return value.TryGetInt64(out var number) ? Enum.ToObject(type, number) : current;
                case JsonValueKind.Number when type.IsPrimitive && type != typeof(bool):
                    try
                    {
                        if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
                        return value.TryGetInt64(out var whole) ? Convert.ChangeType(whole, type, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(Math.Truncate(value.GetDouble()), type, CultureInfo.InvariantCulture);
                    }
                    catch (OverflowException) { return current; }
                case JsonValueKind.Array when type.IsArray || IsList(type):
                    var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = value.EnumerateArray().Select(item => ReadValue(item, elementType, Default(elementType), depth)).ToArray();
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(elementType, items.Length);
                        for (var i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                        return array;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items) list.Add(item);
                    return list;
                case JsonValueKind.Object when depth < MaxDepth && !type.IsPrimitive && type != typeof(string) && !type.IsEnum && !type.IsArray && !IsList(type):
                    return ReadObject(value, current ?? New(type), depth + 1);
                default:
                    return current;
            }
        }

        static object Default(Type type) => type == typeof(string) ? string.Empty : New(type);

        // Through the parameterless constructor when the type has one, else without running a constructor.
        static object New(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
    }
}
