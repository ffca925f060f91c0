// Stand-in for the Unity engine: the host that owns every object and runs the frame loop and the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static string s_dataPath;

        /// <summary>The data folder (--data): persistentDataPath, temporaryCachePath and PlayerPrefs live under it.</summary>
        public static string DataPath
        {
            get
            {
                if (s_dataPath == null) DataPath = Path.Combine(Path.GetTempPath(), "unity-host-" + Environment.ProcessId);
                return s_dataPath;
            }
            set { s_dataPath = Path.GetFullPath(value); Directory.CreateDirectory(s_dataPath); PlayerPrefs.Unload(); }
        }

        /// <summary>Set by Application.Quit; the runner stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        // ---- registry ----
        internal static void Register(GameObject go) => s_objects.Add(go);

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IEnumerable<GameObject> LiveObjects() => s_objects.Where(g => !g.m_destroyed).ToList();
        public static IEnumerable<GameObject> Roots() => LiveObjects().Where(g => g.transform.parent == null);
        public static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type)) return LiveObjects().Where(g => g.activeInHierarchy);
            return LiveObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)));
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_methods.TryGetValue((type, name, args), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsAbstract && !x.ContainsGenericParameters);
            return s_methods[(type, name, args)] = m;
        }

        /// <summary>Calls the named method (no argument, or the one argument when given); false when there is none.</summary>
        internal static bool SendTo(object target, string name, object arg)
        {
            MethodInfo m = arg == null ? FindMethod(target.GetType(), name, 0) : null;
            m ??= FindMethod(target.GetType(), name, 1);
            if (m == null) return false;
            object result = null;
            try { result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            // Any message whose method returns an IEnumerator is started as a coroutine in this
            // stub, Update included. Unity does this for Start, but reports an error for an Update
            // written as a coroutine.
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return true;
        }

        // ---- lifecycle ----
        sealed class State { public bool awoken, enabled, started; }
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Behaviour, State> s_states = new();
        static State StateOf(Behaviour b) => s_states.GetOrCreateValue(b);

        /// <summary>Awake (and OnEnable when enabled) of a component on an active object.</summary>
        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || c.m_destroyed || !c.gameObject.activeInHierarchy) return;
            var s = StateOf(b);
            if (!s.awoken) { s.awoken = true; SendTo(b, "Awake", null); }
            if (b.enabled && !s.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy) { s.enabled = true; SendTo(b, "OnEnable", null); }
        }

        /// <summary>The object became active in hierarchy: Awake/OnEnable down its active subtree.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToList()) Awaken(c);
            foreach (Transform child in go.transform.m_children.ToList()) Activate(child.gameObject);
        }

        /// <summary>The object became inactive: OnDisable and coroutines stopped down the subtree that was active.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var b in go.m_components.OfType<Behaviour>().ToList()) Disable(b);
            foreach (Transform child in go.transform.m_children.ToList())
                if (child.gameObject.m_activeSelf) Deactivate(child.gameObject);
        }

        static void Disable(Behaviour b)
        {
            Coroutines.StopAll(b);
            var s = StateOf(b);
            if (s.enabled) { s.enabled = false; SendTo(b, "OnDisable", null); }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var s = StateOf(b);
            if (b.enabled) Awaken(b);
            else if (s.enabled) { s.enabled = false; SendTo(b, "OnDisable", null); }
        }

        internal static void QueueDestroy(Object obj, float t) => s_pendingDestroy.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    go.transform.m_parent?.m_children.Remove(go.transform);
                    go.transform.m_parent = null;
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b) { if (b.gameObject.activeInHierarchy) Disable(b); EndBehaviour(b); }
                    c.gameObject.m_components.Remove(c);
                    c.m_destroyed = true;
                    break;
                default:
                    if (obj is ScriptableObject) { SendTo(obj, "OnDisable", null); SendTo(obj, "OnDestroy", null); }
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToList()) DestroyTree(child.gameObject);
            foreach (var c in go.m_components.ToList())
            {
                if (c is Behaviour b) EndBehaviour(b);
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
        }

        static void EndBehaviour(Behaviour b)
        {
            Coroutines.StopAll(b);
            if (b is MonoBehaviour mb) Invoker.Cancel(mb, null);
            if (StateOf(b).awoken) SendTo(b, "OnDestroy", null);
        }

        // ---- frame loop ----
        static IEnumerable<Behaviour> ActiveBehaviours() =>
            LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<Behaviour>().ToList())
                .Where(b => b.isActiveAndEnabled).ToList();

        /// <summary>Start to those that have not had it (when 'start'), then the message to every started one.</summary>
        static void Send(string message, bool start)
        {
            foreach (var b in ActiveBehaviours())
            {
                if (!b.isActiveAndEnabled) continue;
                var s = StateOf(b);
                if (!s.started && start) { s.started = true; SendTo(b, "Start", null); if (!b.isActiveAndEnabled) continue; }
                if (message != null && s.started) SendTo(b, message, null);
            }
        }

        /// <summary>Runs one frame: time advances by dt; Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of frame.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            Send(null, true);
            // Fixed steps catch up with no limit in this stub. A single dt of 2 seconds with a
            // fixedDeltaTime of 0.02 would give about 100 FixedUpdate calls in one frame. Unity
            // caps that catch-up with Time.maximumDeltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixed();
                Send("FixedUpdate", false);
                Time.EndFixed();
            }
            Send("Update", true);
            Invoker.Run();
            Coroutines.Resume(false);
            Send("LateUpdate", false);
            Coroutines.Resume(true);
            foreach (var p in s_pendingDestroy.ToList())
                if (p.due <= Time.time) { s_pendingDestroy.Remove(p); DestroyNow(p.obj); }
            s_objects.RemoveAll(g => g.m_destroyed);
            Input.EndFrame();
        }

        /// <summary>Steps frames of simulated time (fast, for tests).</summary>
        public static void RunFor(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += dt) Step(Math.Min(dt, seconds - t));
        }

        /// <summary>Runs frames against the wall clock (about 30 a second).</summary>
        public static void RunRealTime(float seconds)
        {
            var sw = Stopwatch.StartNew();
            double last = 0;
            while (sw.Elapsed.TotalSeconds < seconds && !QuitRequested)
            {
                System.Threading.Thread.Sleep(33);
                double now = Math.Min(sw.Elapsed.TotalSeconds, seconds);
                Step((float)(now - last));
                last = now;
            }
        }

        /// <summary>Calls OnGUI of every active, enabled behaviour (the console collects GUI labels and buttons this way).</summary>
        public static void RunOnGUI()
        {
            // Each call sends OnGUI once, and only when the console asks for it. Unity calls OnGUI
            // every frame, and several times a frame, once per GUI event such as layout and
            // repaint.
            foreach (var b in ActiveBehaviours()) if (b.isActiveAndEnabled) SendTo(b, "OnGUI", null);
        }

        static void SendToLive(string message, object arg)
        {
            foreach (var g in LiveObjects().Where(g => g.activeInHierarchy))
                foreach (var b in g.m_components.OfType<MonoBehaviour>().ToList())
                    if (!b.m_destroyed && StateOf(b).awoken) SendTo(b, message, arg);
        }

        /// <summary>Leaving (false) or returning to (true) the app: OnApplicationFocus, then OnApplicationPause(!focus).</summary>
        public static void SetFocus(bool focus)
        {
            SendToLive("OnApplicationFocus", focus);
            SendToLive("OnApplicationPause", !focus);
        }

        /// <summary>OnApplicationQuit to every live behaviour, PlayerPrefs saved.</summary>
        public static void Quit()
        {
            SendToLive("OnApplicationQuit", null);
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        /// <summary>Destroys every object and clears the static state, so the next test starts clean.</summary>
        public static void Reset()
        {
            foreach (var go in s_objects.ToList()) if (!go.m_destroyed && go.transform.parent == null) DestroyNow(go);
            s_objects.Clear();
            s_pendingDestroy.Clear();
            Coroutines.Clear();
            Invoker.Clear();
            Resources.Clear();
            Input.Clear();
            Application.Clear();
            Time.Reset();
            PlayerPrefs.Unload();
            QuitRequested = false;
        }
    }
}
