// Stand-in for the Unity engine: JsonUtility over the public and [SerializeField] fields of an object,
// each field through System.Text.Json. FromJsonOverwrite throws ArgumentException on bad JSON.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            JsonObject json = new JsonObject();
            foreach (FieldInfo field in Fields(obj.GetType()))
            {
                json[field.Name] = JsonSerializer.SerializeToNode(field.GetValue(obj), field.FieldType, options);
            }
            return json.ToJsonString();
        }

        // Fields missing from the JSON keep their values.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try
            {
                JsonObject root = JsonNode.Parse(json) as JsonObject ?? throw new JsonException("the value is not an object");
                foreach (FieldInfo field in Fields(objectToOverwrite.GetType()))
                {
                    if (root.TryGetPropertyValue(field.Name, out JsonNode node))
                    {
                        field.SetValue(objectToOverwrite, node.Deserialize(field.FieldType, options));
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is ArgumentNullException)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Engine.Declared))
                {
                    // Field types pass unchecked here. A dictionary field, or one holding a class
                    // without [Serializable], is written and read through System.Text.Json,
                    // whereas Unity's JsonUtility skips such fields.
                    if (!field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
