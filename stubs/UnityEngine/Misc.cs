// Stand-in for the rest of UnityEngine that the game calls: Resources.FindObjectsOfTypeAll (inactive objects
// too), JsonUtility (public and [SerializeField] fields, through Newtonsoft.Json), and AndroidJavaClass /
// AndroidJavaObject (they construct, and every call throws: there is no Java here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => StandIn.Runtime.FindObjects(typeof(T), true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => StandIn.Runtime.FindObjects(type, true).ToArray();
    }

    public static class JsonUtility
    {
        /// <summary>Fields only, as Unity serializes them: public or [SerializeField], not [NonSerialized], not
        /// static or readonly, none of the engine's own base classes; references to engine objects are left out.</summary>
        private sealed class FieldResolver : DefaultContractResolver
        {
            private static bool IsEngineObject(Type t)
                => typeof(Object).IsAssignableFrom(t)
                || t.IsArray && IsEngineObject(t.GetElementType())
                || t.IsGenericType && typeof(IList).IsAssignableFrom(t) && IsEngineObject(t.GetGenericArguments()[0]);

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && !(t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !IsEngineObject(f.FieldType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, s_settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        private protected static Exception NoJava() => new Exception("AndroidJavaObject: Java is not available here (not on Android)");

        public T Call<T>(string methodName, params object[] args) => throw NoJava();
        public void Call(string methodName, params object[] args) => throw NoJava();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoJava();
        public void CallStatic(string methodName, params object[] args) => throw NoJava();
        public T Get<T>(string fieldName) => throw NoJava();
        public T GetStatic<T>(string fieldName) => throw NoJava();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
