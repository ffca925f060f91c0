using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// Base of the scene singletons. Instance is the live object of type T: the one in the scene,
    /// or, when there is none, one created on a new GameObject.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                    if (s_instance == null)
                    {
                        s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }

                return s_instance;
            }
        }
    }
}
