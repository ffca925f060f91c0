// Stand-in for the Unity engine: Debug, writing to stderr so the console's stdout stays clean.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// The context only appends its name to the line; Unity uses it to point at that object in
        /// the Editor.
        /// </summary>
        static void Write(string level, object message, Object context) =>
            Console.Error.WriteLine(level + message + (context is null ? "" : " [" + context.name + "]"));
        public static void Log(object message) => Write("", message, null);
        public static void Log(object message, Object context) => Write("", message, context);
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);
        public static void LogError(object message, Object context) => Write("Error: ", message, context);
        public static void LogException(Exception exception) => Write("Exception: ", exception, null);
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", "", null); }
    }
}
