// Stand-in for UnityEngine (Unity engine, not on this machine): the serializer's rules, used when a component is
// made (null serialized fields start empty), cloned (Instantiate) or read from a prefab file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested values stop being filled or copied after 7 levels here; Unity's serializer stops
        /// at a depth of 10.
        /// </summary>
        const int maxDepth = 7;

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> serializableCache = new Dictionary<Type, bool>();

        internal static bool isEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        static bool isCoreBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object) || t == typeof(ValueType);

        internal static bool isList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static Type elementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static bool serializableType(Type t)
        {
            lock (serializableCache)
            {
                if (serializableCache.TryGetValue(t, out bool known))
                    return known;
                serializableCache[t] = false;
                bool result;
                if (t.IsPrimitive)
                    result = t != typeof(IntPtr) && t != typeof(UIntPtr);
                else if (t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                    result = true;
                else if (t.IsArray || isList(t))
                {
                    var e = elementType(t);
                    result = (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !isList(e) && serializableType(e);
                }
                else if (t.IsPointer || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t))
                    result = false;
                else if (t.Assembly == typeof(object).Assembly)
                    result = false;
                else if (t.IsValueType && isEngineType(t))
                    result = true;
                else
                    result = t.IsDefined(typeof(SerializableAttribute), false);
                serializableCache[t] = result;
                return result;
            }
        }

        static bool serializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && serializableType(f.FieldType);

        /// The fields Unity keeps for a type: for the game's types its serialized fields; for the engine's own
        /// component types (their state is native in Unity) every field below the core bases.
        internal static FieldInfo[] fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached))
                    return cached;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !isCoreBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(declared))
                    if (isEngineType(t) && !t.IsValueType && typeof(Object).IsAssignableFrom(t) ? !f.IsStatic && !f.IsLiteral : serializedField(f))
                        list.Add(f);
            var result = list.ToArray();
            lock (fieldCache)
                fieldCache[type] = result;
            return result;
        }

        static bool needsFill(Type t) =>
            t.IsArray || isList(t) || t == typeof(string) ||
            (!typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && serializableType(t) && !isEngineType(t));

        static object empty(Type t, int depth)
        {
            if (t.IsArray)
                return Array.CreateInstance(t.GetElementType(), 0);
            if (t == typeof(string))
                return "";
            if (isList(t))
                return Activator.CreateInstance(t);
            if (depth >= maxDepth || (!t.IsValueType && t.GetConstructor(Type.EmptyTypes) == null))
                return null;
            var o = Activator.CreateInstance(t);
            fillFields(o, depth + 1);
            return o;
        }

        static void fillFields(object o, int depth)
        {
            foreach (var f in fields(o.GetType()))
            {
                if (!needsFill(f.FieldType))
                    continue;
                var v = f.GetValue(o);
                if (v == null)
                {
                    var e = empty(f.FieldType, depth);
                    if (e != null)
                        f.SetValue(o, e);
                }
                else if (f.FieldType.IsValueType && depth < maxDepth)
                {
                    fillFields(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        /// Null serialized fields of a new object (arrays, lists, strings, serializable classes) start empty.
        internal static void fillEmpty(Object o)
        {
            if (!isEngineType(o.GetType()))
                fillFields(o, 0);
        }

        /// A copy of a serialized value, with references to objects inside the cloned hierarchy pointed at the clones.
        internal static object copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
                return null;
            if (v is Object o)
                return map.TryGetValue(o, out var clone) ? clone : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
                return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    r.SetValue(copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (isList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                    r.Add(copy(item, map, depth));
                return r;
            }
            if (depth >= maxDepth)
                return t.IsValueType ? v : null;
            if (t.IsValueType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive)
                        f.SetValue(v, copy(f.GetValue(v), map, depth + 1));
                return v;
            }
            if (!serializableType(t) || isEngineType(t))
                return v;
            var n = Activator.CreateInstance(t, true);
            foreach (var f in fields(t))
                f.SetValue(n, copy(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
