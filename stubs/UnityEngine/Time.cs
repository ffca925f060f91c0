// Stand-in for the Unity engine: Time, driven by the host's clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_time, s_deltaTime, s_unscaledDelta, s_unscaledTime, s_fixedTime;
        static bool s_inFixed;

        public static float time => s_inFixed ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        public static float unscaledDeltaTime => s_unscaledDelta;
        public static float realtimeSinceStartup => s_unscaledTime;
        public static float fixedTime => s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            s_unscaledDelta = dt;
            s_unscaledTime += dt;
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
        }
        internal static void BeginFixed() { s_fixedTime += fixedDeltaTime; s_inFixed = true; }
        internal static void EndFixed() => s_inFixed = false;
        internal static void Reset()
        {
            s_time = s_deltaTime = s_unscaledDelta = s_unscaledTime = s_fixedTime = 0;
            frameCount = 0; fixedDeltaTime = 0.02f; timeScale = 1f;
        }
    }
}
