// Stand-in for the Unity engine: AndroidJavaClass/AndroidJavaObject, which throw as they do off an Android device.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject() { throw new Exception("AndroidJavaObject is not supported on this platform"); }
        public AndroidJavaObject(string className, params object[] args) : this() {}

        public T Call<T>(string methodName, params object[] args) { throw new Exception("AndroidJavaObject is not supported on this platform"); }
        public T CallStatic<T>(string methodName, params object[] args) { throw new Exception("AndroidJavaObject is not supported on this platform"); }
        /// <summary>
        /// Empty here; Unity's releases the Java object reference.
        /// </summary>
        public void Dispose() {}
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) {}
    }
}
