// Stand-in for the Unity engine: coroutines, yield instructions and Invoke, run by the host's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits while keepWaiting is true; the host checks it once a frame, as a nested enumerator.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone exists here; Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    /// <summary>A running coroutine: a stack of enumerators and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal object m_wait;        // null, WaitForSeconds, WaitForEndOfFrame, Coroutine, AsyncOperation
        internal float m_waitUntil;
        internal int m_waitFrame;
        internal Coroutine() { }
    }

    static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static void Clear() => s_running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_methodName = methodName };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Run(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in s_running.ToArray())
                if (co.m_owner == (object)owner && match(co)) Finish(co);
        }

        internal static void StopAll(Behaviour owner)
        {
            foreach (var co in s_running.ToArray())
                if (co.m_owner == (object)owner) Finish(co);
        }

        static void Finish(Coroutine co) { co.m_done = true; s_running.Remove(co); }

        /// <summary>Runs the coroutine until its next yield, as the engine does (nested enumerators run at once).</summary>
        static void Run(Coroutine co)
        {
            co.m_wait = null;
            while (!co.m_done)
            {
                if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) { Finish(co); return; }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object cur = top.Current;
                co.m_waitFrame = Time.frameCount;
                switch (cur)
                {
                    case IEnumerator nested: co.m_stack.Push(nested); continue;
                    case WaitForSeconds w: co.m_wait = w; co.m_waitUntil = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame: case Coroutine: case AsyncOperation: co.m_wait = cur; return;
                    default: co.m_wait = null; return;
                }
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (after Update), or at the end of the frame.</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in s_running.ToArray())
            {
                if (co.m_done) continue;
                bool ready = co.m_wait switch
                {
                    WaitForEndOfFrame => endOfFrame,
                    _ when endOfFrame => false,
                    null => Time.frameCount > co.m_waitFrame,
                    WaitForSeconds => Time.frameCount > co.m_waitFrame && Time.time >= co.m_waitUntil,
                    Coroutine other => other.m_done,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready) Run(co);
            }
        }
    }

    static class Invoker
    {
        sealed class Call { public MonoBehaviour target; public string method; public float due, repeat; }
        static readonly List<Call> s_calls = new List<Call>();

        internal static void Clear() => s_calls.Clear();
        internal static void Add(MonoBehaviour target, string method, float time, float repeat)
            => s_calls.Add(new Call { target = target, method = method, due = Time.time + time, repeat = repeat });
        internal static void Cancel(MonoBehaviour target, string method)
            => s_calls.RemoveAll(c => c.target == (object)target && (method == null || c.method == method));

        internal static void Run()
        {
            foreach (var c in s_calls.ToArray())
            {
                if (c.target.m_destroyed) { s_calls.Remove(c); continue; }
                if (Time.time < c.due || !s_calls.Contains(c)) continue;
                if (c.repeat > 0) c.due += c.repeat; else s_calls.Remove(c);
                if (!Host.SendTo(c.target, c.method, null))
                    Debug.LogError("Trying to Invoke method: " + c.target.GetType().Name + "." + c.method + " couldn't be called.");
            }
        }
    }
}
