// Stand-in for the Unity engine: audio sources and clips keep their state and play silently for the clip's length.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] bool m_Playing;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => m_Playing;

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            time = 0f;
            m_Playing = true;
        }

        public void Stop() { m_Playing = false; time = 0f; }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        // Sound runs in real time, whatever the time scale.
        void Update()
        {
            if (!isPlaying) return;
            // Time grows by the real frame time times the pitch's magnitude, so a negative pitch
            // still runs forward here, while Unity plays the clip backwards.
            time += Time.unscaledDeltaTime * Math.Abs(pitch);
            if (time < clip.length) return;
            if (loop && clip.length > 0) time %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
