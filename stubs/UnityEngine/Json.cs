// Stands in for UnityEngine.JsonUtility, with Unity's rules: only fields are written (public ones and
// [SerializeField] private ones, of serializable types; never properties, never Newtonsoft attributes), and a
// null or missing array, list or [Serializable] object comes back empty, never null. Parsing is Newtonsoft.Json's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) { return obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings); }

        /// <summary>
        /// Parsing here goes through Newtonsoft.Json, so a top-level JSON array or plain value can
        /// be read into T, whereas Unity's FromJson throws an ArgumentException unless the JSON
        /// represents an object.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            object o = JsonConvert.DeserializeObject(json, typeof(T), settings) ?? UnityEngine.Serialized.New(typeof(T));
            Fill(o, 0);
            return (T)o;
        }

        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return SerializableType(f.FieldType, true);
        }

        static bool SerializableType(Type t, bool allowCollection)
        {
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return SerializableType(t.GetElementType(), false);
            if (allowCollection && IsList(t)) return SerializableType(t.GetGenericArguments()[0], false);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsArray || IsList(t)) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t) && t != typeof(decimal) && t != typeof(DateTime);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(Serialized);
        }

        /// <summary>What Unity's serializer puts where a field holds null: "", an empty array or list, a new object.</summary>
        internal static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && depth < 10) { var o = UnityEngine.Serialized.New(t); Fill(o, depth + 1); return o; }
            return null;
        }

        static void Fill(object o, int depth)
        {
            if (o == null || depth >= 10 || o.GetType().IsPrimitive || o is string) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                {
                    object boxed = f.GetValue(o); Fill(boxed, depth + 1); f.SetValue(o, boxed);
                    continue;
                }
                object v = f.GetValue(o);
                if (v == null) { if (f.FieldType != typeof(string)) f.SetValue(o, Empty(f.FieldType, depth)); }
                else if (v is IList list) { for (int i = 0; i < list.Count; i++) if (list[i] != null) Fill(list[i], depth + 1); }
                else if (!(v is string)) Fill(v, depth + 1);
            }
        }

        class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) { return Fields(objectType).Cast<MemberInfo>().ToList(); }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var list = new List<JsonProperty>();
                foreach (var m in GetSerializableMembers(type))
                {
                    var p = CreateProperty(m, MemberSerialization.Fields);
                    var f = (FieldInfo)m;
                    p.PropertyName = f.Name; p.UnderlyingName = f.Name;
                    p.Readable = p.Writable = true; p.Ignored = false;
                    p.Converter = null; p.ItemConverter = null; p.DefaultValueHandling = DefaultValueHandling.Include;
                    p.NullValueHandling = NullValueHandling.Include; p.ObjectCreationHandling = ObjectCreationHandling.Replace;
                    p.ValueProvider = new NotNull(f);
                    list.Add(p);
                }
                return list;
            }

            protected override JsonConverter ResolveContractConverter(Type objectType) { return null; }
        }

        class NotNull : IValueProvider
        {
            readonly FieldInfo f;
            public NotNull(FieldInfo f) { this.f = f; }
            public object GetValue(object target) { return f.GetValue(target) ?? Empty(f.FieldType, 0); }
            public void SetValue(object target, object value) { f.SetValue(target, value); }
        }
    }
}
