// Stand-in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable): there is no
// device, so calls do nothing and return default values or a new stand-in object; runOnUiThread runs the runnable.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        private static T Answer<T>(string name) =>
            typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(name) : default(T);

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable runnable) { runnable(); }
        }

        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName);

        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName);

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
