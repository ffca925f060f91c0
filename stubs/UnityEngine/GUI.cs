// Stand-in for the Unity engine: immediate-mode GUI records the labels and buttons of an OnGUI pass for the console.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void Label(string text) => GUIPass.Add(false, text);
        public static bool Button(string text) => GUIPass.Add(true, text);
    }

    // One OnGUI pass run by the console: what was drawn, and the button label tapped (true once, when drawn).
    static class GUIPass
    {
        static List<(bool button, string text)> s_Items;
        static string s_Tap;
        static bool s_Tapped;

        internal static List<(bool button, string text)> Run(string tap, out bool tapped)
        {
            s_Items = new List<(bool, string)>();
            s_Tap = tap;
            s_Tapped = false;
            try { Host.RunOnGUI(); }
            finally { s_Tap = null; }
            var items = s_Items;
            s_Items = null;
            tapped = s_Tapped;
            return items;
        }

        internal static bool Add(bool button, string text)
        {
            s_Items?.Add((button, text));
            if (!button || s_Tap == null || s_Tap != text) return false;
            s_Tap = null;
            s_Tapped = true;
            return true;
        }
    }
}
