// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T>).
// Runtime listeners are delegates. Persistent calls stand in for handlers wired in the inspector:
// a target object, a method name and an optional fixed argument, called by name like Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public object argument;
            public bool hasArgument;
        }

        private readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>
        /// Stand-in for a handler set in the inspector (the host builds scenes with it). The method
        /// is looked up by name on the target when invoked; a given argument is passed as is,
        /// otherwise a one-parameter method receives the event's own argument.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return persistentCalls[index].target;
        }

        public string GetPersistentMethodName(int index)
        {
            return persistentCalls[index].methodName;
        }

        /// <summary>Stand-in convenience: the fixed argument of a persistent call, or null.</summary>
        public object GetPersistentArgument(int index)
        {
            return persistentCalls[index].argument;
        }

        protected void InvokePersistent(object eventArgument, bool eventHasArgument)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo method = FindMethod(call.target.GetType(), call.methodName, call.hasArgument || eventHasArgument);
                if (method == null)
                {
                    throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                }
                object[] args = new object[0];
                if (method.GetParameters().Length == 1)
                {
                    args = new object[] { call.hasArgument ? call.argument : eventArgument };
                }
                try
                {
                    method.Invoke(call.target, args);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            MethodInfo found = null;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == 1 && withArgument)
                    {
                        return m;
                    }
                    if (count == 0 && found == null)
                    {
                        found = m;
                    }
                }
            }
            return found;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
