// Stand-in for the rest of UnityEngine that the game calls: Resources.FindObjectsOfTypeAll (inactive objects
// too), and AndroidJavaClass / AndroidJavaObject (they construct, and every call throws: there is no Java here).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => StandIn.Runtime.FindObjects(typeof(T), true).Cast<T>().ToArray();
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        private protected static Exception NoJava() => new Exception("AndroidJavaObject: Java is not available here (not on Android)");

        public T Call<T>(string methodName, params object[] args) => throw NoJava();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoJava();
        public T GetStatic<T>(string fieldName) => throw NoJava();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
