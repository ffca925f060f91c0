// Stand-in for the Unity engine: Object, the base of every engine object (identity, null after Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }

    public class Object
    {
        static int s_nextId;
        [NonSerialized] readonly int m_id = ++s_nextId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name = "";

        public string name
        {
            get => this is Component c && c.gameObject is GameObject go ? go.name : m_name;
            set { if (this is Component c && c.gameObject is GameObject go) go.name = value; else m_name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;

        static bool IsNull(Object o) => o is null || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNull(a), bn = IsNull(b);
            return an && bn;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroyed at the end of the frame (or after t seconds), as the engine does.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Host.QueueDestroy(obj, t);
        }
        public static void DestroyObject(Object obj, float t = 0f) => Destroy(obj, t);
        /// <summary>
        /// allowDestroyingAssets is ignored and any object is destroyed at once; Unity refuses to
        /// destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            Host.DestroyNow(obj);
        }
        /// <summary>
        /// Empty in this stub; in Unity, the object is kept alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Host.FindObjects(type).FirstOrDefault();
    }

    /// <summary>
    /// Instantiate: copies a GameObject tree and its components' serialized fields (public or [SerializeField] in game
    /// types; every field but [NonSerialized] ones in the stand-in's own types), remapping references into the tree.
    /// </summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject rootGo = original as GameObject ?? (original as Component)?.gameObject;
            if (rootGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            GameObject cloneRoot = Build(rootGo, null, map, created);
            cloneRoot.name = rootGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src)
                {
                    (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                    CopyFields(src, pair.Value, map);
                    (pair.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            if (parent != null) cloneRoot.transform.SetParent(parent, worldStays);
            foreach (var go in created) go.m_built = true;
            Host.Activate(cloneRoot);
            return map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, false);
            created.Add(go);
            go.m_activeSelf = src.m_activeSelf;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.AttachTo(parent);
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_children.ToList())
                Build(child.gameObject, go.transform, map, created);
            return go;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, engine));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (IsEngineType(t)) return !typeof(Delegate).IsAssignableFrom(t);
            return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth, engine), i);
                    return arr;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var e in (System.Collections.IList)v) list.Add(CopyValue(e, map, depth, engine));
                return list;
            }
            bool serializableClass = t.IsDefined(typeof(SerializableAttribute), false);
            if (t.IsValueType || (serializableClass && depth < 10 && t.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, Type.EmptyTypes) != null))
            {
                object copy = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return engine ? v : null;
        }
    }
}
