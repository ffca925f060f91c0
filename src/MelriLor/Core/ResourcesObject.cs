using System;
using System.Collections;
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// An inspector reference to an asset under Resources, by path, loaded only when asked for and
    /// kept until Unload.
    /// </summary>
    [Serializable]
    public class ResourcesObject
    {
        public string Path;

        private UnityEngine.Object m_loaded;

        public T LoadAs<T>() where T : UnityEngine.Object
        {
            if (m_loaded == null)
            {
                m_loaded = Resources.Load<T>(Path);
            }

            return m_loaded as T;
        }

        /// <summary>
        /// A coroutine; GetLoadedObject returns the asset once it has finished.
        /// </summary>
        public IEnumerator LoadAsync<T>() where T : UnityEngine.Object
        {
            if (m_loaded == null)
            {
                ResourceRequest request = Resources.LoadAsync<T>(Path);
                yield return request;
                m_loaded = request.asset;
            }
        }

        public T GetLoadedObject<T>() where T : UnityEngine.Object
        {
            return m_loaded as T;
        }

        /// <summary>
        /// Drops the reference; Resources.UnloadUnusedAssets then frees the asset.
        /// </summary>
        public void Unload()
        {
            m_loaded = null;
        }
    }
}
