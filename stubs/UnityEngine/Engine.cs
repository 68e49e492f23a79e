// Stand-in for the Unity engine: the engine itself, driven by the host. It keeps the objects and scenes,
// delivers the messages and runs the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal sealed class SceneRecord(string name, int buildIndex)
        {
            public readonly string name = name;
            public readonly int buildIndex = buildIndex;
        }

        private record SceneOperation(int buildIndex, bool load, LoadSceneMode mode);

        // A class, not a record: calls are told apart by reference.
        private sealed class InvokeCall(MonoBehaviour owner, string method, float due)
        {
            public readonly MonoBehaviour owner = owner;
            public readonly string method = method;
            public readonly float due = due;
        }

        private record PendingDestroy(Object target, float due);

        internal const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private const float FixedStep = 0.02f;

        internal static readonly SceneRecord DontDestroyScene = new SceneRecord("DontDestroyOnLoad", -1);

        private static readonly List<string> sceneNames = new List<string>();
        private static readonly List<Action> sceneBuilds = new List<Action>();
        private static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        private static readonly List<GameObject> toWake = new List<GameObject>();
        private static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        private static readonly List<SceneOperation> operations = new List<SceneOperation>();
        private static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static SceneRecord activeScene;
        private static SceneRecord building;
        private static int prefabDepth;
        private static float fixedAccumulator;
        private static int fixedSteps;

        // ---- host-facing API ----

        // Build index = order of registration; registering a name again replaces its build.
        public static void RegisterScene(string name, Action build)
        {
            int index = sceneNames.IndexOf(name);
            if (index >= 0)
            {
                sceneBuilds[index] = build;
                return;
            }
            sceneNames.Add(name);
            sceneBuilds.Add(build);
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

        public static void AddResource(string path, Object asset) => resources[path] = asset;

        // Clears objects, scenes, time, input and settings, then loads firstScene in the first Frame.
        public static void Start(string firstScene)
        {
            foreach (GameObject go in objects)
            {
                // Old objects are only marked destroyed, with no OnDisable or OnDestroy sent, and
                // DestroyNow and DestroyRoots send none either; Unity sends OnDestroy to the
                // awoken behaviours of a destroyed object, and OnDisable to the enabled ones.
                MarkDestroyed(go);
            }
            objects.Clear();
            behaviours.Clear();
            toStart.Clear();
            toWake.Clear();
            loaded.Clear();
            operations.Clear();
            invokes.Clear();
            coroutines.Clear();
            destroys.Clear();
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
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            // This loop sets no limit on how many fixed steps one frame may run, unlike Unity,
            // which caps a frame's time with Time.maximumDeltaTime; here the count follows
            // Time.deltaTime alone, about deltaTime / 0.02 steps.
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
        }

        // Calls the message on every awoken, enabled and active behaviour that declares it.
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

        public static IEnumerable<GameObject> AllObjects() => objects.FindAll(go => !go.destroyed);

        public static IEnumerable<string> LoadedScenes() => loaded.ConvertAll(scene => scene.name);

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

        internal static void AddBehaviour(MonoBehaviour behaviour) => behaviours.Add(behaviour);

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
            // Activation sends only Awake, and nothing here sends OnEnable, unlike Unity, which
            // sends OnEnable after Awake to each enabled behaviour of an object that becomes
            // active.
            if (go.isAsset || go.pendingWake || go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            WakeComponents(go);
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Wake(go.transform.GetChild(i).gameObject);
            }
        }

        private static void WakeComponents(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    WakeBehaviour(behaviour);
                }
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

        internal static void QueueDestroy(Object target, float delay) => destroys.Add(new PendingDestroy(target, Time.time + delay));

        private static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
            {
                return;
            }
            if (target is GameObject go)
            {
                go.transform.SetParentLocal(null);
                MarkDestroyed(go);
                return;
            }
            if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                MarkDestroyed(go.transform.GetChild(i).gameObject);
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
            List<PendingDestroy> due;
            while ((due = destroys.FindAll(d => d.due <= Time.time)).Count > 0)
            {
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
            if (!methodCache.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = Array.Find(t.GetMethods(Declared), m => m.Name == name && !m.IsGenericMethodDefinition);
                }
                methodCache[(type, name)] = method;
            }
            return method;
        }

        // Calls the message if the behaviour declares it (false if not); an exception is logged.
        internal static bool Send(MonoBehaviour behaviour, string message, object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message);
            if (method == null)
            {
                return false;
            }
            object[] values = Array.ConvertAll(method.GetParameters(), parameter => ArgumentFor(parameter, args));
            try
            {
                if (method.Invoke(behaviour, values) is IEnumerator routine && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + " in " + behaviour.GetType().Name + "." + message + ": " + e.InnerException);
            }
            return true;
        }

        // The given argument, else the parameter's default value.
        private static object ArgumentFor(ParameterInfo parameter, object[] args)
        {
            if (args != null && parameter.Position < args.Length)
            {
                return args[parameter.Position];
            }
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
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
            float frameDelta = Time.deltaTime;
            Time.deltaTime = FixedStep;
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
                Time.deltaTime = frameDelta;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            InvokeCall call = new InvokeCall(owner, method, Time.time + delay);
            int index = invokes.FindIndex(other => other.due > call.due);
            invokes.Insert(index < 0 ? invokes.Count : index, call);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(call => call.owner == owner && call.method == method);

        private static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.due > Time.time)
                {
                    break;
                }
                if (invokes.Remove(call) && !call.owner.destroyed && !Send(call.owner, call.method, null))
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
            // Any yielded value other than WaitForFixedUpdate or WaitForSeconds, including another
            // Coroutine, waits just one frame here; Unity waits until a yielded Coroutine has
            // finished.
            coroutine.waitFixed = current is WaitForFixedUpdate;
            coroutine.resumeFrame = coroutine.waitFixed ? fixedSteps + 1 : Time.frameCount + 1;
            coroutine.resumeTime = current is WaitForSeconds wait ? Time.time + wait.seconds : float.MinValue;
        }

        private static void RunCoroutines(bool fixedStep)
        {
            int now = fixedStep ? fixedSteps : Time.frameCount;
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && !coroutine.owner.destroyed && coroutine.waitFixed == fixedStep
                    && now >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime)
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
                    }
                }
            }
        }

        // ---- scenes ----

        internal static void QueueSceneOperation(int buildIndex, bool load, LoadSceneMode mode) => operations.Add(new SceneOperation(buildIndex, load, mode));

        internal static int BuildIndexOf(string name) => sceneNames.IndexOf(name);

        internal static int SceneCount => sceneNames.Count;

        internal static SceneRecord ActiveScene => activeScene;

        // Applies the loads and unloads asked for since the last frame, then wakes the new objects.
        private static void RunSceneOperations()
        {
            if (operations.Count == 0)
            {
                return;
            }
            List<SceneOperation> pending = new List<SceneOperation>(operations);
            operations.Clear();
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
            List<GameObject> woken = new List<GameObject>(toWake);
            toWake.Clear();
            woken.ForEach(go => go.pendingWake = false);
            foreach (GameObject go in woken)
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    WakeComponents(go);
                }
            }
        }

        private static void DestroyRoots(Predicate<SceneRecord> inScene)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && inScene(go.sceneRecord))
                {
                    MarkDestroyed(go);
                }
            }
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                DestroyRoots(scene => scene != DontDestroyScene);
                loaded.Clear();
            }
            SceneRecord record = new SceneRecord(sceneNames[buildIndex], buildIndex);
            loaded.Add(record);
            if (mode == LoadSceneMode.Single || activeScene == null)
            {
                activeScene = record;
            }
            building = record;
            try
            {
                sceneBuilds[buildIndex]();
            }
            catch (Exception e)
            {
                Debug.LogError("Building scene " + record.name + " failed: " + e);
            }
            finally
            {
                building = null;
            }
        }

        private static void Unload(int buildIndex)
        {
            SceneRecord record = loaded.Find(s => s.buildIndex == buildIndex);
            if (record == null)
            {
                return;
            }
            DestroyRoots(scene => scene == record);
            loaded.Remove(record);
            if (activeScene == record)
            {
                activeScene = loaded.Count > 0 ? loaded[0] : null;
            }
        }

        internal static Object LoadResource(string path) => resources.GetValueOrDefault(path);
    }
}
