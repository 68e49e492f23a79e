// Stand-in for the Unity engine: Object, the base of everything the engine owns. A destroyed object
// equals null; Destroy acts at the end of the frame; Instantiate deep-copies a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        // A component's name is its object's name.
        public string name
        {
            get => this is Component component ? component.gameObject.name : objectName;
            set
            {
                if (this is Component component)
                {
                    component.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        internal static bool IsNull(Object obj) => (object)obj == null || obj.destroyed;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = GameObjectOf(target);
            if (!IsNull(go))
            {
                // For a child object this marks the root of its whole hierarchy. Unity instead
                // leaves a non-root object in its scene and only logs a warning that
                // DontDestroyOnLoad works on root GameObjects.
                go.transform.root.gameObject.sceneRecord = Engine.DontDestroyScene;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.FindActive<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindActive<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object
        {
            Transform source = SourceOf(original).transform;
            return Instantiate(original, source.position, source.rotation);
        }

        // Copies the original's whole object hierarchy, remaps references inside it and wakes the copy.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = SourceOf(original);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sourceComponents = new List<Component>();
            GameObject root = CopyTree(source, null, map, sourceComponents);
            root.name = source.name + "(Clone)";
            foreach (Component component in sourceComponents)
            {
                Cloner.CopyFields(component, (Component)map[component], map);
            }
            root.transform.position = position;
            root.transform.rotation = rotation;
            root.transform.localScale = source.transform.lossyScale;
            Engine.Wake(root);
            return (T)map[original];
        }

        internal static GameObject GameObjectOf(Object obj) => obj as GameObject ?? (obj as Component)?.gameObject;

        private static GameObject SourceOf(Object original)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return GameObjectOf(original);
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> sourceComponents)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeSelf = source.activeSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            // The Transform comes first, so a RectTransform replaces the copy's Transform before the rest.
            foreach (Component component in source.components)
            {
                map[component] = copy.AddComponentQuiet(component.GetType());
                sourceComponents.Add(component);
            }
            Transform sourceTransform = source.transform;
            Transform copyTransform = copy.transform;
            copyTransform.SetParentLocal(parent);
            copyTransform.localPosition = sourceTransform.localPosition;
            copyTransform.localRotation = sourceTransform.localRotation;
            copyTransform.localScale = sourceTransform.localScale;
            for (int i = 0; i < sourceTransform.childCount; i++)
            {
                CopyTree(sourceTransform.GetChild(i).gameObject, copyTransform, map, sourceComponents);
            }
            return copy;
        }
    }

    // Field copying for Instantiate: engine components copy all their fields, scripts what Unity
    // serializes. References into the copied hierarchy become references to the copies.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
        {
            if (source is Behaviour behaviour)
            {
                ((Behaviour)copy).enabled = behaviour.enabled;
            }
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                field.SetValue(copy, CopyValue(field.GetValue(source), map));
            }
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                List<FieldInfo> fields = new List<FieldInfo>();
                for (Type t = type; !IsCoreType(t); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    fields.AddRange(t.GetFields(Engine.Declared).Where(field => !field.IsLiteral && (engine || IsSerialized(field))));
                }
                cached = fields.ToArray();
                fieldCache[type] = cached;
            }
            return cached;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static bool IsSerialized(FieldInfo field)
        {
            return !field.IsStatic && !field.IsInitOnly && !field.IsNotSerialized
                && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null)
                && IsSerializableType(field.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (IsList(t))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (t.IsValueType)
            {
                return true;
            }
            if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            // Any type that .NET marks serializable passes, including Dictionary and arrays or
            // lists of arrays or lists, so such fields are copied here. Unity's serializer skips
            // them, and its Instantiate leaves them as the new component's initialisers set them.
            return t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly || t.IsSerializable;
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            Type type = value.GetType();
            // Through this map a plain object shared by several fields stays shared in the copy,
            // and cycles are kept. Without [SerializeReference], Unity's serializer gives each
            // field its own copy.
            if (!type.IsValueType && map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return arrayCopy;
            }
            if (IsList(type))
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                map[value] = listCopy;
                foreach (object item in (IList)value)
                {
                    listCopy.Add(CopyValue(item, map));
                }
                return listCopy;
            }
            if (!type.IsValueType && !type.IsSerializable && type.Assembly != typeof(Object).Assembly)
            {
                return value;
            }
            object result = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
            {
                map[value] = result;
            }
            for (Type t = type; t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Engine.Declared))
                {
                    field.SetValue(result, CopyValue(field.GetValue(value), map));
                }
            }
            return result;
        }
    }
}
