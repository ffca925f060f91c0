// Stand-in for the Unity engine: Application (a desktop player, paths under the data folder), SystemInfo and Screen.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Chinese, Danish, Dutch, English, Finnish, French, German, Italian, Japanese, Korean, Norwegian, Polish, Portuguese,
        Russian, Spanish, Swedish, Turkish, ChineseSimplified, ChineseTraditional
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whereas Unity reports the platform that is actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static string persistentDataPath => Host.DataPath;
        public static string temporaryCachePath { get { var p = Path.Combine(Host.DataPath, "cache"); Directory.CreateDirectory(p); return p; } }
        public static string version => "1.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        /// <summary>Every URL the game asked to open, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>
        /// Only records the URL in OpenedURLs; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => OpenedURLs.Add(url);

        internal static void Clear() => OpenedURLs.Clear();
    }

    public static class SystemInfo
    {
        public static int systemMemorySize => 4096;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }
}
