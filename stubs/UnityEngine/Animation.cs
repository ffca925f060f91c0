// Stand-in for the Unity engine: clips with a length and events, the legacy Animation component, curves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WrapMode also has Default, Clamp and PingPong, which this stub does not declare.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, ClampForever = 8 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }

        // As the engine does: the named method on every MonoBehaviour of the object, with no argument or the one it takes.
        internal static void Fire(GameObject go, AnimationEvent e)
        {
            bool found = false;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                var m = Host.FindMethod(mb.GetType(), e.functionName, 0) ?? Host.FindMethod(mb.GetType(), e.functionName, 1);
                if (m == null) continue;
                found = true;
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { e.Argument(ps[0].ParameterType) };
                try
                {
                    if (m.Invoke(mb, args) is IEnumerator routine) mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException x) { Debug.LogException(x.InnerException ?? x); }
            }
            if (!found) Debug.LogError("'" + go.name + "' AnimationEvent '" + e.functionName + "' has no receiver! Are you missing a component?");
        }

        object Argument(Type t)
        {
            if (t == typeof(AnimationEvent)) return this;
            if (t == typeof(float)) return floatParameter;
            if (t == typeof(int)) return intParameter;
            if (t == typeof(string)) return stringParameter;
            if (t.IsEnum) return Enum.ToObject(t, intParameter);
            return objectReferenceParameter;
        }

        // Fires the events of a clip whose time lies in [from, to); a looping clip repeats them every length.
        internal static void FireBetween(GameObject go, AnimationClip clip, float from, float to, bool loop)
        {
            if (clip == null || to <= from) return;
            float len = clip.length;
            float start = loop && len > 0 ? Mathf.Floor(from / len) * len : 0f;
            for (float offset = start; offset < to; offset += len)
            {
                foreach (var e in clip.events)
                {
                    float t = offset + e.time;
                    if (t >= from && t < to && go) Fire(go, e);
                }
                if (!loop || len <= 0) break;
            }
        }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        // Built in code by the scene builder: a name, a length in seconds, looping or not.
        public AnimationClip(string name, float length, bool loop = false)
        {
            // Unity's AnimationClip has only a parameterless constructor and takes its length from
            // its curves; here the length is fixed at construction and the clip holds no curves.
            this.name = name;
            this.length = length;
            wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
        }

        public float length { get; private set; }
        public WrapMode wrapMode { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        public AnimationEvent[] events => m_Events.ToArray();
        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
        /// <summary>
        /// Empty here, whereas Unity's SampleAnimation poses the object's animated properties from
        /// the clip's curves at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal bool playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float time { get; set; }
        public float length => clip.length;
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>The legacy Animation component: plays named clips for their length and fires their events.</summary>
    public sealed class Animation : Behaviour
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;
        [NonSerialized] string m_Queued;

        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get => m_Clip;
            set { m_Clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
        }

        public AnimationState this[string name] => m_States.Find(s => s.name == name);
        public bool isPlaying => m_States.Exists(s => s.playing);

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode });
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play() => m_Clip != null && Play(m_Clip.name);

        // Stops the others; a state already playing goes on without rewinding, as the engine does.
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null || !isActiveAndEnabled) return false;
            foreach (var s in m_States) if (s != state) Rewind(s);
            state.playing = true;
            return true;
        }

        /// <summary>
        /// Unity queues every call and returns a new duplicate state that cross-fades in; here only
        /// the last queued name is kept, it starts with no fade, and the clip's own state is
        /// returned.
        /// </summary>
        public AnimationState CrossFadeQueued(string animation)
        {
            if (!isPlaying) Play(animation);
            else m_Queued = animation;
            return this[animation];
        }

        public void Stop()
        {
            m_Queued = null;
            foreach (var s in m_States) Rewind(s);
        }

        public void Stop(string name)
        {
            var s = this[name];
            if (s != null) Rewind(s);
        }

        static void Rewind(AnimationState s) { s.playing = false; s.time = 0f; }

        void OnEnable()
        {
            if (playAutomatically && m_Clip != null && !isPlaying) Play();
        }

        void Update()
        {
            foreach (var s in m_States.ToArray())
            {
                if (!s.playing) continue;
                // Time advances by Time.deltaTime alone, whereas Unity also scales it by the
                // state's speed, which this stub's AnimationState does not have.
                float from = s.time, to = from + Time.deltaTime;
                bool loop = s.wrapMode == WrapMode.Loop;
                if (!loop && to > s.length && s.wrapMode != WrapMode.ClampForever) to = Math.Max(from, s.length) + 1e-4f;
                s.time = to;
                AnimationEvent.FireBetween(gameObject, s.clip, from, to, loop);
                if (loop && s.length > 0) s.time %= s.length;
                else if (s.time >= s.length && s.wrapMode != WrapMode.ClampForever)
                {
                    Rewind(s);
                    if (m_Queued != null && !isPlaying) { var q = m_Queued; m_Queued = null; Play(q); }
                }
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length => keys.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // Unity returns a one-key curve when timeStart equals timeEnd; this stub has no such
            // check and divides by zero.
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Hermite between the keys around t, clamped at both ends.
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                     + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
