// Stand-in for the Unity engine: GameObject, a named, layered, tagged holder of components with a
// Transform first. Objects made inside Engine.MakePrefab are assets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool pendingWake;
        internal Engine.SceneRecord sceneRecord;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            this.components.Add(transform);
            Engine.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelf = value;
            // Changing activity sends no OnEnable or OnDisable, unlike Unity: activation only
            // wakes behaviours with Awake, and deactivation only stops coroutines.
            if (!was && activeInHierarchy)
            {
                Engine.Wake(this);
            }
            else if (was && !activeInHierarchy)
            {
                Engine.StopCoroutinesBelow(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = AddComponentQuiet(componentType);
            if (component is MonoBehaviour behaviour && !isAsset && !pendingWake && activeInHierarchy)
            {
                Engine.WakeBehaviour(behaviour);
            }
            return component;
        }

        // Adds the component without waking it. A Transform type (RectTransform) replaces the transform.
        internal Component AddComponentQuiet(Type componentType)
        {
            if (componentType.IsInstanceOfType(transform))
            {
                return transform;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            if (component is Transform replacement)
            {
                transform.MoveTo(replacement);
                components[components.IndexOf(transform)] = replacement;
                transform = replacement;
                return replacement;
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour && !isAsset)
            {
                Engine.AddBehaviour(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // Depth first, this object included; only objects active in the hierarchy.
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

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
            found.AddRange(components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.CollectInChildren(found);
            }
        }

        // Calls the method on every enabled behaviour of this active object that declares it.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored, so no error is logged when no behaviour declares
            // the method; Unity logs one unless DontRequireReceiver is given.
            if (IsNull(this) || !activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed && behaviour.enabled)
                {
                    Engine.Send(behaviour, methodName, new[] { value });
                }
            }
        }
    }
}
