// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (Invoke, coroutines) and the
// yield instructions; Engine.cs runs them.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        // Logs for live objects only (prefab assets being built stay quiet).
        internal void LogAction(string text)
        {
            if (!gameObject.isAsset)
            {
                Debug.Log(GetType().Name + " " + name + ": " + text);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => !IsNull(this) && enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        // Calls the method (found by the message rule) after time seconds of scaled time.
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);

        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);

        // Runs the routine at once up to its first yield; it goes on in the frame loop.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.StartCoroutine(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }
    }

    public sealed class WaitForSeconds(float seconds)
    {
        internal readonly float seconds = seconds;
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal bool waitFixed;
        internal int resumeFrame;     // frame (or fixed step, when waitFixed) from which it may go on
        internal float resumeTime;    // scaled time from which it may go on

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
