// Stand-in for the Unity engine: Resources (text assets from the Resources folder beside the game, objects the scene builder registers) and TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_bytes);
        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Makes an object loadable at a path (as the scene builder's prefabs and assets).</summary>
        public static void Register(string path, Object obj) => s_registered[path] = obj;

        internal static void Clear() { s_registered.Clear(); s_loaded.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_registered.TryGetValue(path, out var obj) && obj && systemTypeInstance.IsInstanceOfType(obj)) return obj;
            // Unlike Unity, which can load any asset type, this stub finds only registered objects
            // or text files, so other types give null.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            return LoadText(path);
        }

        static TextAsset LoadText(string path)
        {
            if (s_loaded.TryGetValue(path, out var cached) && cached) return cached;
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return s_loaded[path] = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// The load happens at once and the request is already done; in Unity it completes over
        /// later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type), isDone = true };

        /// <summary>
        /// Nothing is unloaded here; Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
