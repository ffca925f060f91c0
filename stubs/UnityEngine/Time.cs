// Stand-in for the Unity engine: Time, driven by the host's clock (no time scale: scaled and unscaled time agree).
namespace UnityEngine
{
    public static class Time
    {
        static float s_time, s_delta, s_fixedTime;
        static bool s_inFixed;

        public static float time => s_inFixed ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;
        public static float unscaledDeltaTime => s_delta;
        /// <summary>
        /// Unlike Unity, where realtimeSinceStartup is wall-clock time, this stub returns the sum
        /// of the host's frame steps.
        /// </summary>
        public static float realtimeSinceStartup => s_time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static float fixedTime => s_fixedTime;

        internal static void Advance(float dt) { frameCount++; s_delta = dt; s_time += dt; }
        internal static void BeginFixed() { s_fixedTime += fixedDeltaTime; s_inFixed = true; }
        internal static void EndFixed() => s_inFixed = false;
        internal static void Reset() { s_time = s_delta = s_fixedTime = 0; frameCount = 0; fixedDeltaTime = 0.02f; }
    }
}
