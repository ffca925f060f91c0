// Stand-in for the Unity engine: UnityEvent and its listeners (persistent ones are what the scene wires).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Unity's EditorAndRuntime state is absent, so RuntimeOnly has a different underlying value
    /// here than in Unity.
    /// </summary>
    public enum UnityEventCallState { Off, RuntimeOnly }

    public abstract class UnityEventBase
    {
        // A persistent call on an engine object keeps its target and method, so Instantiate points it at the copy.
        [Serializable]
        sealed class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public Delegate call;
            public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
        }

        readonly List<PersistentCall> m_Persistent = new List<PersistentCall>();
        [NonSerialized] readonly List<Delegate> m_Runtime = new List<Delegate>();

        public int GetPersistentEventCount() => m_Persistent.Count;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_Persistent[index].state = state;

        // What the editor wires in a scene; the scene builder adds these in code.
        protected void AddPersistent(Delegate call) => m_Persistent.Add(call.Target is Object o
            ? new PersistentCall { target = o, method = call.Method }
            : new PersistentCall { call = call });
        protected void AddRuntime(Delegate call) => m_Runtime.Add(call);
        protected void RemoveRuntime(Delegate call) => m_Runtime.Remove(call);

        protected void InvokeAll(object[] args)
        {
            var calls = new List<Action>();
            foreach (var p in m_Persistent)
            {
                if (p.state == UnityEventCallState.Off) continue;
                if (p.call != null) { var d = p.call; calls.Add(() => Invoke(d.Method, d.Target, args)); }
                else if (p.target) { var t = p.target; var m = p.method; calls.Add(() => Invoke(m, t, args)); }
            }
            foreach (var d in m_Runtime) calls.Add(() => Invoke(d.Method, d.Target, args));
            foreach (var c in calls) c();
        }

        static void Invoke(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity, UnityEvent here has no RemoveListener or RemoveAllListeners, so a runtime
        /// listener added through this stays for the event's life.
        /// </summary>
        public void AddListener(UnityAction call) => AddRuntime(call);
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke() => InvokeAll(null);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveRuntime(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}
