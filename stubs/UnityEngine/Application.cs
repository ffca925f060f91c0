// Stand-in for the Unity engine: Application (a desktop player, paths under the data folder), SystemInfo and Screen.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static string persistentDataPath => Host.DataPath;
        public static string temporaryCachePath { get { var p = Path.Combine(Host.DataPath, "cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => System.AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string version => "1.0";
        public static string identifier => "com.standin.game";
        public static string bundleIdentifier => identifier;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>Reachable: the stand-in talks to loopback servers.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Every URL the game asked to open, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        public static void OpenURL(string url) => OpenedURLs.Add(url);
        public static void Quit() => Host.Quit();

        internal static void Clear() { OpenedURLs.Clear(); internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-" + Host.DataPath.GetHashCode().ToString("x8");
        public static string deviceModel => "Stand-in PC";
        public static string deviceName => System.Environment.MachineName;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static int systemMemorySize => 4096;
        public static int processorCount => System.Environment.ProcessorCount;
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi => 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
