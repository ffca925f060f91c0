/*
 * Thin wrappers over the engine's Debug calls; Debug and Info both log at the plain level, so the
 * console does not tell them apart.
 */
namespace MelriLor.Core
{
    /// <summary>
    /// Levelled logging to the engine log.
    /// </summary>
    public static class Log
    {
        public static void Debug(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Info(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        /// <summary>
        /// The optional context object is passed on so the console can highlight it.
        /// </summary>
        public static void Error(string message, UnityEngine.Object context = null)
        {
            UnityEngine.Debug.LogError(message, context);
        }
    }
}
