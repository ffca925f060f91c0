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

        private static PauseListener s_listener;

        /// <summary>
        /// Raised with true when the app is paused and false when it resumes. The first subscriber
        /// creates the object that receives the engine's OnApplicationPause.
        /// </summary>
        public static event Action<bool> ApplicationPaused
        {
            add
            {
                if (s_listener == null)
                {
                    GameObject listenerObject = new GameObject("MelriLor.Application");
                    UnityEngine.Object.DontDestroyOnLoad(listenerObject);
                    s_listener = listenerObject.AddComponent<PauseListener>();
                }
                s_applicationPaused += value;
            }
            remove
            {
                s_applicationPaused -= value;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get { return UnityEngine.Application.systemLanguage; }
        }

        private class PauseListener : MonoBehaviour
        {
            private void OnApplicationPause(bool paused)
            {
                if (s_applicationPaused != null)
                {
                    s_applicationPaused(paused);
                }
            }
        }
    }
}
