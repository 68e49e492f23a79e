// Stand-in for the Unity engine: JsonUtility for the public and [SerializeField] fields of plain objects
// (numbers, booleans, strings, enums as numbers, nested serializable objects, arrays and lists).
// FromJsonOverwrite throws ArgumentException on bad JSON, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return ToNode(obj).ToJsonString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException("objectToOverwrite");
            }
            JsonObject root;
            try
            {
                root = JsonNode.Parse(json) as JsonObject;
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (root == null)
            {
                throw new ArgumentException("JSON parse error: the value is not an object");
            }
            try
            {
                Overwrite(root, objectToOverwrite);
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static JsonNode ToNode(object value)
        {
            if (value == null)
            {
                return null;
            }
            Type type = value.GetType();
            if (value is string || value is bool)
            {
                return JsonValue.Create(value is string ? (object)(string)value : (bool)value);
            }
            if (type.IsEnum)
            {
                return JsonValue.Create(Convert.ToInt64(value));
            }
            if (type.IsPrimitive)
            {
                return JsonNode.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            if (value is IList)
            {
                JsonArray array = new JsonArray();
                foreach (object item in (IList)value)
                {
                    array.Add(ToNode(item));
                }
                return array;
            }
            JsonObject json = new JsonObject();
            foreach (FieldInfo field in Fields(type))
            {
                json[field.Name] = ToNode(field.GetValue(value));
            }
            return json;
        }

        private static void Overwrite(JsonObject json, object target)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                JsonNode node;
                if (json.TryGetPropertyValue(field.Name, out node))
                {
                    field.SetValue(target, FromNode(node, field.FieldType, field.GetValue(target)));
                }
            }
        }

        private static object FromNode(JsonNode node, Type type, object current)
        {
            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return node.GetValue<string>();
            }
            if (type == typeof(bool))
            {
                return node.GetValue<bool>();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, node.GetValue<long>());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                JsonArray array = node.AsArray();
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                foreach (JsonNode item in array)
                {
                    list.Add(FromNode(item, itemType, null));
                }
                if (!type.IsArray)
                {
                    return list;
                }
                Array result = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(result, 0);
                return result;
            }
            object target = current;
            if (target == null)
            {
                target = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            }
            Overwrite(node.AsObject(), target);
            return target;
        }
    }
}
