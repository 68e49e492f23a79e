// Stand-in for the Unity engine: the engine itself, driven by the host. It keeps the live objects and
// the scenes, delivers the messages (Awake, Start, FixedUpdate, Update, LateUpdate, ...) and runs the
// frame loop: scene loads, fixed steps with physics, Update, Invokes, coroutines, LateUpdate, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal class SceneRecord
        {
            public string name;
            public int buildIndex;
        }

        private class SceneDefinition
        {
            public string name;
            public Action build;
        }

        private class SceneOperation
        {
            public int buildIndex;
            public bool load;
            public LoadSceneMode mode;
        }

        private class InvokeCall
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        private class PendingDestroy
        {
            public Object target;
            public float due;
        }

        private const float FixedStep = 0.02f;

        internal static readonly SceneRecord DontDestroyScene = new SceneRecord { name = "DontDestroyOnLoad", buildIndex = -1 };

        private static readonly List<SceneDefinition> definitions = new List<SceneDefinition>();
        private static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        private static List<GameObject> objects = new List<GameObject>();
        private static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static List<GameObject> toWake = new List<GameObject>();
        private static List<SceneRecord> loaded = new List<SceneRecord>();
        private static List<SceneOperation> operations = new List<SceneOperation>();
        private static List<InvokeCall> invokes = new List<InvokeCall>();
        private static List<Coroutine> coroutines = new List<Coroutine>();
        private static List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static SceneRecord activeScene;
        private static SceneRecord building;
        private static int prefabDepth;
        private static float fixedAccumulator;
        private static int fixedSteps;

        // ---- host-facing API ----

        // Build index = order of registration; registering a name again replaces its build.
        public static void RegisterScene(string name, Action build)
        {
            foreach (SceneDefinition definition in definitions)
            {
                if (definition.name == name)
                {
                    definition.build = build;
                    return;
                }
            }
            definitions.Add(new SceneDefinition { name = name, build = build });
        }

        // Objects made inside build are assets: no messages, not found, in no scene, kept across loads.
        public static GameObject MakePrefab(Func<GameObject> build)
        {
            prefabDepth++;
            try
            {
                return build();
            }
            finally
            {
                prefabDepth--;
            }
        }

        public static void AddResource(string path, Object asset)
        {
            resources[path] = asset;
        }

        // Clears all objects, scenes, time, input and layers, re-reads the settings and loads firstScene
        // (it takes effect in the first Frame). Registered scenes stay.
        public static void Start(string firstScene)
        {
            foreach (GameObject go in objects)
            {
                MarkDestroyed(go);
            }
            objects = new List<GameObject>();
            behaviours = new List<MonoBehaviour>();
            toStart = new List<MonoBehaviour>();
            toWake = new List<GameObject>();
            loaded = new List<SceneRecord>();
            operations = new List<SceneOperation>();
            invokes = new List<InvokeCall>();
            coroutines = new List<Coroutine>();
            destroys = new List<PendingDestroy>();
            resources.Clear();
            activeScene = null;
            building = null;
            prefabDepth = 0;
            fixedAccumulator = 0f;
            fixedSteps = 0;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Application.Reset();
            QualitySettings.Reset();
            PlayerPrefs.Load();
            SceneManager.LoadScene(firstScene);
        }

        // One frame of dt real seconds.
        public static void Frame(float dt)
        {
            RunSceneOperations();
            Time.BeginFrame(dt);
            Input.BeginFrame();
            RunStarts();

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= FixedStep - 1e-5f)
            {
                fixedAccumulator -= FixedStep;
                FixedStepOnce();
            }

            RunStarts();
            CallAll("Update");
            RunInvokes();
            RunCoroutines(false);
            CallAll("LateUpdate");
            RunDestroys();
            Input.EndFrame();
        }

        // Calls the message on every active and enabled behaviour that declares it (message rule).
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, message, args);
                }
            }
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            return objects.FindAll(go => !go.destroyed);
        }

        public static IEnumerable<string> LoadedScenes()
        {
            return loaded.ConvertAll(scene => scene.name);
        }

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            if (prefabDepth > 0)
            {
                go.isAsset = true;
                return;
            }
            objects.Add(go);
            go.sceneRecord = building ?? activeScene;
            if (building != null)
            {
                go.pendingWake = true;
                toWake.Add(go);
            }
        }

        internal static void AddBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal static IEnumerable<T> FindActive<T>() where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T)
                {
                    yield return (T)(Object)go;
                    continue;
                }
                foreach (Component component in go.components.ToArray())
                {
                    if (component is T && !component.destroyed)
                    {
                        yield return (T)(Object)component;
                    }
                }
            }
        }

        // Awake for the behaviours of an object that has become active, and of its active children.
        internal static void Wake(GameObject go)
        {
            if (go.isAsset || go.pendingWake || go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    WakeBehaviour((MonoBehaviour)component);
                }
            }
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                Wake(t.GetChild(i).gameObject);
            }
        }

        internal static void WakeBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || behaviour.destroyed)
            {
                return;
            }
            behaviour.awoken = true;
            toStart.Add(behaviour);
            Send(behaviour, "Awake", null);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroys.Add(new PendingDestroy { target = target, due = Time.time + delay });
        }

        private static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            if (go != null)
            {
                go.transform.DetachAll();
                MarkDestroyed(go);
                return;
            }
            Component component = target as Component;
            if (component is Transform)
            {
                Debug.LogError("Destroying the Transform of " + component.name + " is not allowed");
                return;
            }
            if (component != null)
            {
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                MarkDestroyed(t.GetChild(i).gameObject);
            }
            foreach (Component component in go.components)
            {
                component.destroyed = true;
            }
            go.destroyed = true;
        }

        private static void RunDestroys()
        {
            bool any = false;
            while (true)
            {
                List<PendingDestroy> due = destroys.FindAll(d => d.due <= Time.time);
                if (due.Count == 0)
                {
                    break;
                }
                destroys.RemoveAll(d => d.due <= Time.time);
                foreach (PendingDestroy d in due)
                {
                    DestroyNow(d.target);
                }
                any = true;
            }
            if (any)
            {
                Prune();
            }
        }

        private static void Prune()
        {
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            toStart.RemoveAll(b => b.destroyed);
            destroys.RemoveAll(d => Object.IsNull(d.target));
            invokes.RemoveAll(call => call.owner.destroyed);
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        // ---- messages ----

        // The most-derived declaration (public or private) of the message, walking up to MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo method;
            if (methodCache.TryGetValue((type, name), out method))
            {
                return method;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (candidate.Name == name && !candidate.IsGenericMethodDefinition)
                    {
                        method = candidate;
                        break;
                    }
                }
                if (method != null)
                {
                    break;
                }
            }
            methodCache[(type, name)] = method;
            return method;
        }

        // Calls the message on the behaviour if it declares it; false if it does not. An exception is
        // logged, as the engine does, and the frame goes on.
        internal static bool Send(MonoBehaviour behaviour, string message, object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message);
            if (method == null)
            {
                return false;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = null;
            if (parameters.Length > 0)
            {
                values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (args != null && i < args.Length)
                    {
                        values[i] = args[i];
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        values[i] = parameters[i].DefaultValue;
                    }
                    else if (parameters[i].ParameterType.IsValueType)
                    {
                        values[i] = Activator.CreateInstance(parameters[i].ParameterType);
                    }
                }
            }
            try
            {
                object result = method.Invoke(behaviour, values);
                if (result is IEnumerator && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.StartCoroutine((IEnumerator)result);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + " in " + behaviour.GetType().Name + "." + message + ": " + e.InnerException);
            }
            return true;
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return behaviour.started && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Runs(behaviour))
                {
                    Send(behaviour, message, null);
                }
            }
        }

        // Start for the awoken behaviours that are enabled and active and have not started yet.
        private static void RunStarts()
        {
            bool progress = true;
            while (progress && toStart.Count > 0)
            {
                progress = false;
                foreach (MonoBehaviour behaviour in toStart.ToArray())
                {
                    if (behaviour.destroyed || behaviour.started)
                    {
                        toStart.Remove(behaviour);
                    }
                    else if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    {
                        toStart.Remove(behaviour);
                        behaviour.started = true;
                        progress = true;
                        Send(behaviour, "Start", null);
                    }
                }
            }
        }

        private static void FixedStepOnce()
        {
            Time.BeginFixedStep(FixedStep);
            try
            {
                RunStarts();
                CallAll("FixedUpdate");
                Physics.Step(FixedStep);
                fixedSteps++;
                RunCoroutines(true);
            }
            finally
            {
                Time.EndFixedStep();
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            InvokeCall call = new InvokeCall { owner = owner, method = method, due = Time.time + delay };
            int index = invokes.FindIndex(other => other.due > call.due);
            invokes.Insert(index < 0 ? invokes.Count : index, call);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(call => call.owner == owner && call.method == method);
        }

        private static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.due > Time.time)
                {
                    break;
                }
                if (!invokes.Remove(call) || call.owner.destroyed)
                {
                    continue;
                }
                if (!Send(call.owner, call.method, null))
                {
                    Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
                }
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
            Step(coroutine);
        }

        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + " in coroutine of " + coroutine.owner.GetType().Name + ": " + e);
                more = false;
            }
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            object current = coroutine.routine.Current;
            coroutine.waitFixed = current is WaitForFixedUpdate;
            coroutine.resumeFrame = coroutine.waitFixed ? fixedSteps + 1 : Time.frameCount + 1;
            coroutine.resumeTime = current is WaitForSeconds ? Time.time + ((WaitForSeconds)current).seconds : float.MinValue;
        }

        private static void RunCoroutines(bool fixedStep)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done || coroutine.owner.destroyed || coroutine.waitFixed != fixedStep)
                {
                    continue;
                }
                int now = fixedStep ? fixedSteps : Time.frameCount;
                if (now >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime)
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        internal static void StopCoroutinesBelow(GameObject go)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                for (Transform t = coroutine.owner.transform; t != null; t = t.parent)
                {
                    if (ReferenceEquals(t.gameObject, go))
                    {
                        coroutine.done = true;
                        break;
                    }
                }
            }
        }

        // ---- scenes ----

        internal static void QueueSceneOperation(int buildIndex, bool load, LoadSceneMode mode)
        {
            operations.Add(new SceneOperation { buildIndex = buildIndex, load = load, mode = mode });
        }

        internal static int BuildIndexOf(string name)
        {
            return definitions.FindIndex(d => d.name == name);
        }

        internal static int SceneCount
        {
            get { return definitions.Count; }
        }

        internal static SceneRecord ActiveScene
        {
            get { return activeScene; }
        }

        // Applies the loads and unloads asked for since the last frame, in order, then wakes the objects
        // of the new scenes once all of them exist.
        private static void RunSceneOperations()
        {
            if (operations.Count == 0)
            {
                return;
            }
            List<SceneOperation> pending = operations;
            operations = new List<SceneOperation>();
            foreach (SceneOperation operation in pending)
            {
                if (operation.load)
                {
                    Load(operation.buildIndex, operation.mode);
                }
                else
                {
                    Unload(operation.buildIndex);
                }
            }
            Prune();
            List<GameObject> woken = toWake;
            toWake = new List<GameObject>();
            foreach (GameObject go in woken)
            {
                go.pendingWake = false;
            }
            foreach (GameObject go in woken)
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    foreach (Component component in go.components.ToArray())
                    {
                        if (component is MonoBehaviour)
                        {
                            WakeBehaviour((MonoBehaviour)component);
                        }
                    }
                }
            }
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            SceneDefinition definition = definitions[buildIndex];
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null && go.sceneRecord != DontDestroyScene)
                    {
                        MarkDestroyed(go);
                    }
                }
                loaded.Clear();
            }
            SceneRecord scene = new SceneRecord { name = definition.name, buildIndex = buildIndex };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null)
            {
                activeScene = scene;
            }
            building = scene;
            try
            {
                definition.build();
            }
            catch (Exception e)
            {
                Debug.LogError("Building scene " + definition.name + " failed: " + e);
            }
            finally
            {
                building = null;
            }
        }

        private static void Unload(int buildIndex)
        {
            SceneRecord scene = loaded.Find(s => s.buildIndex == buildIndex);
            if (scene == null)
            {
                return;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && go.sceneRecord == scene)
                {
                    MarkDestroyed(go);
                }
            }
            loaded.Remove(scene);
            if (activeScene == scene)
            {
                activeScene = loaded.Count > 0 ? loaded[0] : null;
            }
        }

        internal static Object LoadResource(string path)
        {
            Object asset;
            resources.TryGetValue(path, out asset);
            return asset;
        }
    }
}
