// Stand-in for the Unity engine: the Android Java bridge exists for the build only; this host is no Android player.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected static Exception NotHere() => new NotSupportedException("AndroidJava* is not available off Android");

        public AndroidJavaObject(string className, params object[] args) => throw NotHere();
        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => throw NotHere();
        public T Call<T>(string methodName, params object[] args) => throw NotHere();
        public void CallStatic(string methodName, params object[] args) => throw NotHere();
        public T CallStatic<T>(string methodName, params object[] args) => throw NotHere();
        public T GetStatic<T>(string fieldName) => throw NotHere();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw NotHere();
    }
}
