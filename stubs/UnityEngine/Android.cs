// Stands in for UnityEngine's Android bridge (AndroidJavaClass / AndroidJavaObject). There is no Java VM: a call
// that returns a Java object answers with a new proxy object, any other call answers default(T). Nothing throws.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(className + "." + fieldName); }
        public void Dispose() { }

        static T Answer<T>(string name)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
