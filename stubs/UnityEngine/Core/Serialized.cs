// Stands in for Unity's serializer: the scene data that fills serialized fields (DESIGN.md "Scene data") and the
// copy that Instantiate makes (serialized fields copied, references inside the cloned hierarchy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Serialized
    {
        /// <summary>
        /// This is the nesting limit for both filling and copying. Unity's own serialization depth
        /// limit is 10, so classes nested deeper than this are cut off sooner here.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> Core = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>A new instance: through the parameterless constructor when there is one, else uninitialised (as for GameManager).</summary>
        internal static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return FormatterServices.GetUninitializedObject(type);
            try { return ctor.Invoke(null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !Core.Contains(t); t = t.BaseType) list.AddRange(t.GetFields(Declared));
                return fieldCache[type] = list.ToArray();
            }
        }
        static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        /// <summary>A [Serializable] type of the game's or an engine type's own (not a delegate, not a System collection).</summary>
        static bool IsSerializableClass(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
            && !t.IsAbstract && !t.IsPrimitive && !t.IsEnum && !(t.Namespace ?? "").StartsWith("System");
        static bool IsSerializableType(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType()))
            || (IsList(t) && IsSerializableType(t.GetGenericArguments()[0]))
            || IsSerializableClass(t) || (t.IsValueType && t.Assembly == Stubs);
        static bool IsEngineType(Type t) => t.Assembly == Stubs && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

        // ---- scene data: blank engine objects for the null serialized fields of the game's own components ----

        internal static void Fill(object obj, GameObject owner, int depth = 0)
        {
            var type = obj.GetType();
            if (depth == 0 && type.Assembly == Stubs) return;   // built-in components keep their own defaults
            foreach (var f in Fields(type))
            {
                if (f.DeclaringType.Assembly == Stubs || !IsSerialized(f)) continue;
                if (f.FieldType.IsValueType && f.FieldType.Assembly != Stubs && IsSerializableClass(f.FieldType) && depth < MaxDepth)
                {
                    var boxed = f.GetValue(obj);   // a [Serializable] struct: fill its fields in place
                    Fill(boxed, owner, depth + 1);
                    f.SetValue(obj, boxed);
                    continue;
                }
                if (f.GetValue(obj) != null) continue;
                var v = Blank(f.FieldType, f.Name, owner, depth, f.IsDefined(typeof(HideInInspector), true));
                if (v != null) f.SetValue(obj, v);
            }
        }

        static object Blank(Type ft, string name, GameObject owner, int depth, bool hidden)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (IsList(ft)) return Activator.CreateInstance(ft);
            // Unity leaves an unassigned object reference null. Here a null GameObject or
            // component field of an engine type gets a new child object, named after the field,
            // under the owner. Other non-abstract engine assets get a fresh instance. The field
            // stays null when it is hidden, when there is no owner, or when its type is a core
            // type other than Transform.
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (hidden || !IsEngineType(ft) || ft.IsAbstract) return null;
                if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
                {
                    if (owner == null || (Core.Contains(ft) && ft != typeof(Transform))) return null;
                    var child = new GameObject(name, null, owner.tf is RectTransform || ft == typeof(RectTransform));
                    child.tf.SetParentRaw(owner.tf, false);
                    if (ft == typeof(GameObject)) return child;
                    return typeof(Transform).IsAssignableFrom(ft) ? child.tf : (object)child.AddComponent(ft);
                }
                var asset = (Object)New(ft);
                asset.name = name;
                return asset;
            }
            if (depth < MaxDepth && ft.IsClass && IsSerializableClass(ft))
            {
                var o = New(ft);
                Fill(o, owner, depth + 1);
                return o;
            }
            return null;
        }

        // ---- Instantiate ----

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var root = CloneStructure(src, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
            return root;
        }

        static GameObject CloneStructure(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, null, src.tf is RectTransform) { tag = src.tag, layer = src.layer };
            go.active = src.active;
            map[src] = go;
            map[src.tf] = go.tf;
            go.tf.CopyLocal(src.tf);
            if (parent != null) { go.tf.parentT = parent; parent.children.Add(go.tf); }
            foreach (var comp in src.comps)
            {
                if (comp.destroyed || comp is Transform) continue;
                var c = (Component)New(comp.GetType());
                c.Attach(go);
                go.comps.Add(c);
                if (c is Behaviour b) { b.isEnabled = ((Behaviour)comp).isEnabled; Engine.behaviours.Add(b); }
                map[comp] = c;
            }
            foreach (var child in src.tf.children) CloneStructure(child.gameObject, go.tf, map);
            return go;
        }

        internal static Object CloneAsset(Object original)
        {
            var copy = (Object)New(original.GetType());
            CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
            {
                if (f.IsStatic || f.IsLiteral) continue;
                bool engineField = f.DeclaringType.Assembly == Stubs;
                if (!engineField && (!IsSerialized(f) || !IsSerializableType(f.FieldType))) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
            }
            var t = v.GetType();
            if (t.IsValueType && (t.Assembly == Stubs || !IsSerializableClass(t))) return v;
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth));
                return list;
            }
            if (IsSerializableClass(t) || IsEngineType(t))
            {
                if (depth >= MaxDepth) return t.IsValueType ? v : null;
                var copy = New(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
