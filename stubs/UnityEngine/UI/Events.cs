// Stand-in for UnityEngine.Events: UnityEvent with persistent (target, method name) listeners that Instantiate copies, and runtime delegates that it does not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public int argumentCount;
        public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        List<PersistentCall> _persistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> _runtimeCalls = new List<Delegate>();

        List<Delegate> RuntimeCalls { get { return _runtimeCalls ?? (_runtimeCalls = new List<Delegate>()); } }

        public int GetPersistentEventCount() { return _persistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return _persistentCalls[index].target; }
        public string GetPersistentMethodName(int index) { return _persistentCalls[index].methodName; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { _persistentCalls[index].callState = state; }
        public void RemoveAllListeners() { RuntimeCalls.Clear(); }

        // Stand-in only: wires a listener as the editor would (the delegate's target must be a UnityEngine.Object).
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }

        protected void AddPersistent(Delegate call)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object: " + call.Method.Name);
            _persistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, argumentCount = call.Method.GetParameters().Length });
        }

        protected void AddCall(Delegate call) { RuntimeCalls.Add(call); }
        protected void RemoveCall(Delegate call) { RuntimeCalls.RemoveAll(d => d.Equals(call)); }

        // Persistent listeners first, then runtime ones, as Unity does; a listener added or removed meanwhile waits for the next Invoke.
        protected void InvokeAll(object[] args, Action<Delegate> invokeRuntime)
        {
            foreach (var p in _persistentCalls.ToArray())
            {
                if (p.callState == UnityEventCallState.Off || p.target == null) continue;
                var method = FindMethod(p.target.GetType(), p.methodName, p.argumentCount);
                if (method == null) { Debug.LogError("UnityEvent: no method " + p.methodName + " on " + p.target.GetType().Name); continue; }
                try { method.Invoke(p.target, args.Take(p.argumentCount).ToArray()); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
            foreach (var d in RuntimeCalls.ToArray()) invokeRuntime(d);
        }

        /// <summary>
        /// Matches a method only by its name and its parameter count, unlike Unity, which also
        /// matches the parameter types of a persistent call.
        /// </summary>
        static MethodInfo FindMethod(Type type, string name, int argumentCount)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argumentCount);
                if (m != null) return m;
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction<T0, T1> call) { AddPersistent(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }
}
