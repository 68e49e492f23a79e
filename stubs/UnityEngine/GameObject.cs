// Stand-in for the Unity engine: GameObject, a named, layered, tagged holder of components with a
// Transform first. Objects made inside Engine.MakePrefab are assets; the others are live in a scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool pendingWake;
        internal Engine.SceneRecord sceneRecord;
        private bool active = true;
        private Transform transformValue;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transformValue = new Transform();
            transformValue.gameObject = this;
            components.Add(transformValue);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformValue; t != null; t = t.parent)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal Scene scene
        {
            get { return new Scene(SceneOf()); }
        }

        internal Engine.SceneRecord SceneOf()
        {
            return transformValue.root.gameObject.sceneRecord;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy)
            {
                Engine.Wake(this);
            }
            else if (was && !activeInHierarchy)
            {
                Engine.StopCoroutinesBelow(this);
            }
        }

        internal void SetActiveSilently(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = AddComponentQuiet(componentType);
            if (component is MonoBehaviour && !isAsset && !pendingWake && activeInHierarchy)
            {
                Engine.WakeBehaviour((MonoBehaviour)component);
            }
            return component;
        }

        // Adds the component without waking it (Instantiate wakes the whole copy at the end). A Transform
        // type replaces the object's transform (RectTransform), keeping its place in the hierarchy.
        internal Component AddComponentQuiet(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transformValue))
                {
                    return transformValue;
                }
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.gameObject = this;
                transformValue.MoveTo(replacement);
                components[components.IndexOf(transformValue)] = replacement;
                transformValue = replacement;
                return replacement;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour && !isAsset)
            {
                Engine.AddBehaviour((MonoBehaviour)component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T)
                {
                    found.Add((T)(object)component);
                }
            }
            return found.ToArray();
        }

        // Depth first, this object included; only objects active in the hierarchy.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default(T);
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            for (int i = 0; i < transformValue.childCount; i++)
            {
                T found = transformValue.GetChild(i).gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents<T>());
            for (int i = 0; i < transformValue.childCount; i++)
            {
                transformValue.GetChild(i).gameObject.CollectInChildren(found);
            }
        }

        // Calls the method on every enabled behaviour of this active object that declares it (message rule).
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (IsNull(this) || !activeInHierarchy)
            {
                return;
            }
            bool received = false;
            object[] args = { value };
            foreach (Component component in components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && !behaviour.destroyed && behaviour.enabled)
                {
                    received |= Engine.Send(behaviour, methodName, args);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }
    }
}
