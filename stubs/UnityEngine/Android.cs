// Stand-in for the Unity engine: the Android Java bridge. This host is no Android player: a Java class is
// there only when a stand-in for the device's Java side registers it in Device; anything else throws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Stand-ins for the device's Java classes, by class name; their public members answer the calls.</summary>
        public static readonly Dictionary<string, object> Device = new Dictionary<string, object>();

        protected static Exception NotHere() => new NotSupportedException("AndroidJava* is not available off Android");
        protected object m_target;

        public AndroidJavaObject(string className, params object[] args) => throw NotHere();
        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);

        public T GetStatic<T>(string fieldName)
        {
            object value = m_target?.GetType().GetProperty(fieldName)?.GetValue(m_target) ?? throw NotHere();
            return value is T t ? t : (T)(object)new AndroidJavaObject { m_target = value };
        }

        object Invoke(string methodName, object[] args)
        {
            var method = m_target?.GetType().GetMethod(methodName) ?? throw NotHere();
            return method.Invoke(m_target, args);
        }

        /// <summary>The Java side's UnityPlayer.UnitySendMessage: calls the method on the named active GameObject.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            var go = Host.LiveObjects().FirstOrDefault(g => g.name == objectName && g.activeInHierarchy);
            if (go == null) return;
            foreach (var c in go.GetComponents<MonoBehaviour>()) Host.SendTo(c, methodName, message);
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            if (!Device.TryGetValue(className, out m_target)) throw NotHere();
        }
    }
}
