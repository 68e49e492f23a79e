// Stand-in for the Unity engine: Object, the base of everything the engine owns. A destroyed object
// compares equal to null and tests false; Destroy takes effect at the end of the frame; Instantiate
// deep-copies a GameObject hierarchy with its components and remaps references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public string name
        {
            get
            {
                Component component = this as Component;
                return component != null && (object)component.gameObject != null ? component.gameObject.name : objectName;
            }
            set
            {
                Component component = this as Component;
                if (component != null && (object)component.gameObject != null)
                {
                    component.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if (other != null && obj == null)
            {
                return false;
            }
            return this == obj;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object obj)
        {
            return (object)obj == null || obj.destroyed;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
            if ((object)go != null && go.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted (" + obj.name + ")");
                return;
            }
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (IsNull(go))
            {
                return;
            }
            go.transform.root.gameObject.sceneRecord = Engine.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in Engine.FindActive<T>())
            {
                return found;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(Engine.FindActive<T>()).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, true, position, rotation);
        }

        // Copies the original's object hierarchy (the whole object of a component), then wakes the copy.
        private static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
            {
                source = ((Component)original).gameObject;
            }
            if ((object)source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sourceComponents = new List<Component>();
            GameObject root = CopyTree(source, null, map, sourceComponents);
            root.name = source.name + "(Clone)";
            foreach (Component component in sourceComponents)
            {
                Cloner.CopyFields(component, (Component)map[component], map);
            }
            Transform t = root.transform;
            if (placed)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            t.localScale = source.transform.lossyScale;
            Engine.Wake(root);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> sourceComponents)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActiveSilently(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform sourceTransform = source.transform;
            if (sourceTransform.GetType() != typeof(Transform))
            {
                copy.AddComponentQuiet(sourceTransform.GetType());
            }
            Transform copyTransform = copy.transform;
            map[sourceTransform] = copyTransform;
            sourceComponents.Add(sourceTransform);
            copyTransform.SetParentLocal(parent);
            copyTransform.localPosition = sourceTransform.localPosition;
            copyTransform.localRotation = sourceTransform.localRotation;
            copyTransform.localScale = sourceTransform.localScale;
            foreach (Component component in source.components.ToArray())
            {
                if (component is Transform)
                {
                    continue;
                }
                map[component] = copy.AddComponentQuiet(component.GetType());
                sourceComponents.Add(component);
            }
            for (int i = 0; i < sourceTransform.childCount; i++)
            {
                CopyTree(sourceTransform.GetChild(i).gameObject, copyTransform, map, sourceComponents);
            }
            return copy;
        }
    }

    // Field copying for Instantiate. Engine components (this assembly) copy all their fields; script
    // components copy what Unity serializes: public or [SerializeField] fields of serializable types.
    // References to objects inside the copied hierarchy are replaced by their copies.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static void CopyFields(Component source, Component copy, Dictionary<object, object> map)
        {
            Behaviour behaviour = source as Behaviour;
            if (behaviour != null)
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
            FieldInfo[] cached;
            if (fieldCache.TryGetValue(type, out cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral)
                    {
                        continue;
                    }
                    if (engine || IsSerialized(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
            {
                return true;
            }
            if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            return typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly || t.IsSerializable;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate)
            {
                return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            object mapped;
            if (!type.IsValueType && map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            if (value is Object)
            {
                return value;
            }
            if (value is Array)
            {
                Array array = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            bool deep = type.IsValueType || type.IsSerializable || type.Assembly == typeof(Object).Assembly;
            if (!deep)
            {
                return value;
            }
            object result = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
            {
                map[value] = result;
            }
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(result, CopyValue(field.GetValue(value), map));
                }
            }
            return result;
        }
    }
}
