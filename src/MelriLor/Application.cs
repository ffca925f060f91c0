using System;
using UnityEngine;

namespace MelriLor
{
    /// <summary>
    /// The library's application events. Code inside the MelriLor namespaces finds this class
    /// before UnityEngine.Application, so it also passes on the engine values that code reads.
    /// </summary>
    public static class Application
    {
        private static Action<bool> s_applicationPaused;

        private static Action s_applicationQuitting;

        private static LifecycleListener s_listener;

        /// <summary>
        /// Raised with true when the app is paused and false when it resumes. The first subscriber
        /// creates the object that receives the engine's OnApplicationPause.
        /// </summary>
        public static event Action<bool> ApplicationPaused
        {
            add { EnsureListener(); s_applicationPaused += value; }
            remove { s_applicationPaused -= value; }
        }

        /// <summary>
        /// Raised when the app quits.
        /// </summary>
        internal static event Action ApplicationQuitting
        {
            add { EnsureListener(); s_applicationQuitting += value; }
            remove { s_applicationQuitting -= value; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return UnityEngine.Application.systemLanguage; }
        }

        private static void EnsureListener()
        {
            if (s_listener == null)
            {
                GameObject listenerObject = new GameObject("MelriLor.Application");
                UnityEngine.Object.DontDestroyOnLoad(listenerObject);
                s_listener = listenerObject.AddComponent<LifecycleListener>();
            }
        }

        private class LifecycleListener : MonoBehaviour
        {
            private void OnApplicationPause(bool paused)
            {
                if (s_applicationPaused != null)
                {
                    s_applicationPaused(paused);
                }
            }

            private void OnApplicationQuit()
            {
                if (s_applicationQuitting != null)
                {
                    s_applicationQuitting();
                }
            }
        }
    }
}
