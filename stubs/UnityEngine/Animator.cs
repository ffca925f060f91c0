// Stand-in for the Unity engine: Animator over a minimal controller model the scene builder makes in code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// A controller: named states per layer (the first of a layer is its default), each with a clip (length, events)
    /// and StateMachineBehaviours; transitions from a state or from any state (from = null) on a trigger or a bool
    /// parameter value, and/or on exit time. Example:
    /// <code>var idle = c.AddState("idle", 1f, loop: true); var boom = c.AddState("boom", 2f);
    /// boom.clip.AddEvent(new AnimationEvent { time = 1.5f, functionName = "OnBoom" });
    /// c.AddTransition(idle, boom, "press"); c.AddTransition(boom, idle);  // back when the clip ends</code>
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public sealed class State
        {
            public string name { get; internal set; }
            public int layer { get; internal set; }
            public AnimationClip clip { get; internal set; }
            public List<StateMachineBehaviour> behaviours { get; } = new List<StateMachineBehaviour>();
        }

        internal sealed class Transition
        {
            public State from, to;
            public string param;
            public object value;
            public float? exitTime;
        }

        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        public State AddState(string name, float length, bool loop = false, int layer = 0)
        {
            var s = new State { name = name, layer = layer, clip = new AnimationClip(name, length, loop) };
            states.Add(s);
            return s;
        }

        /// <summary>param null: on exit time only (1 = the clip's end). value null: a trigger (or a bool that is true).</summary>
        public void AddTransition(State from, State to, string param = null, object value = null, float? exitTime = null)
        {
            if (param == null && exitTime == null) exitTime = 1f;
            transitions.Add(new Transition { from = from, to = to, param = param, value = value, exitTime = exitTime });
        }

        internal State Find(string name, int layer) =>
            states.Find(s => (layer < 0 || s.layer == layer) && (s.name == name || name.EndsWith("." + s.name)));
        internal int LayerCount => states.Count == 0 ? 0 : states.Max(s => s.layer) + 1;
        internal State Default(int layer) => states.Find(s => s.layer == layer);
    }

    public sealed class Animator : Behaviour
    {
        sealed class Layer { public RuntimeAnimatorController.State current, pending; public float time; }

        RuntimeAnimatorController m_Controller;
        [NonSerialized] Layer[] m_Layers;
        [NonSerialized] readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> m_Triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; OnDisable(); }
        }

        public bool isInitialized => m_Controller != null && isActiveAndEnabled;

        Layer[] Layers
        {
            get
            {
                if (m_Layers == null && m_Controller != null)
                {
                    m_Layers = new Layer[Math.Max(1, m_Controller.LayerCount)];
                    for (int i = 0; i < m_Layers.Length; i++) m_Layers[i] = new Layer { pending = m_Controller.Default(i) };
                }
                return m_Layers;
            }
        }

        // Parameters and Play reach an animator that is playing only, as in the engine.
        bool Playing(string what)
        {
            if (isInitialized) return true;
            Debug.LogWarning("Animator is not playing an AnimatorController (" + what + ") on " + name);
            return false;
        }

        public void SetTrigger(string name) { if (Playing(name)) m_Triggers.Add(name); }
        public void ResetTrigger(string name) { if (Playing(name)) m_Triggers.Remove(name); }
        public void SetBool(string name, bool value) { if (Playing(name)) m_Params[name] = value; }

        public void Play(string stateName, int layer = -1)
        {
            if (!Playing(stateName)) return;
            var state = m_Controller.Find(stateName, layer);
            if (state == null) { Debug.LogWarning("Animator.Play: state '" + stateName + "' could not be found"); return; }
            Layers[state.layer].pending = state;
        }

        void OnDisable()
        {
            m_Layers = null;
            m_Params.Clear();
            m_Triggers.Clear();
        }

        // Once a frame: a state asked for by Play (or the default) is entered, time runs, events fire, then the first
        // transition whose conditions hold is taken (OnStateEnter of the new state, then OnStateExit of the old one).
        void Update()
        {
            var layers = Layers;
            if (layers == null) return;
            for (int i = 0; i < layers.Length && isActiveAndEnabled; i++)
            {
                var l = layers[i];
                if (l.pending != null) Enter(l, i, l.pending);
                if (l.current == null) continue;
                float from = l.time, to = from + Time.deltaTime;
                l.time = to;
                AnimationEvent.FireBetween(gameObject, l.current.clip, from, to, l.current.clip.isLooping);
                if (l.pending != null || l.current == null) continue;
                var t = NextTransition(l);
                if (t != null) Enter(l, i, t.to);
            }
        }

        void Enter(Layer l, int index, RuntimeAnimatorController.State state)
        {
            var old = l.current;
            l.pending = null;
            l.current = state;
            l.time = 0f;
            foreach (var b in state.behaviours) b.OnStateEnter(this, default, index);
            if (old != null) foreach (var b in old.behaviours) b.OnStateExit(this, default, index);
        }

        RuntimeAnimatorController.Transition NextTransition(Layer l)
        {
            float normalized = l.current.clip.length > 0 ? l.time / l.current.clip.length : 1f;
            foreach (var anyState in new[] { true, false })
                foreach (var t in m_Controller.transitions)
                {
                    if (anyState ? t.from != null : t.from != l.current) continue;
                    if (t.exitTime.HasValue && normalized < t.exitTime.Value) continue;
                    if (t.param != null)
                    {
                        bool trigger = t.value == null && m_Triggers.Contains(t.param);
                        object v = m_Params.TryGetValue(t.param, out var set) ? set : false;
                        if (!(trigger || (t.value ?? true).Equals(v))) continue;
                        if (anyState && t.to == l.current && !trigger) continue;
                        if (trigger) m_Triggers.Remove(t.param);
                    }
                    else if (anyState && t.to == l.current) continue;
                    return t;
                }
            return null;
        }
    }
}
