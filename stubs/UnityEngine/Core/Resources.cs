// Stand-in for UnityEngine (Unity engine, not on this machine): Resources, reading the game's own assets from
// EngineHost.resourcesPath (prefab .json files, .uxml documents, text files) and blank placeholders for missing art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() : this("") { }

        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static GameObject holder;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            bool component = typeof(Component).IsAssignableFrom(systemTypeInstance);
            var key = (path, component ? typeof(GameObject) : systemTypeInstance);
            if (!cache.TryGetValue(key, out var asset))
            {
                asset = loadAsset(path, key.Item2, component);
                cache[key] = asset;
            }
            if (asset is GameObject go && component)
                return go.GetComponent(systemTypeInstance);
            return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>
        /// A built-in resource is never read here: each call makes a new blank object of the
        /// requested type, named after the path, or a new empty GameObject. Unity returns its real
        /// built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)placeholder(typeof(T), path);

        static Object loadAsset(string path, Type type, bool component)
        {
            string basePath = Path.Combine(EngineHost.resourcesPath ?? "", path);
            if (type != typeof(TextAsset) && File.Exists(basePath + ".json"))
                return Prefab.load(File.ReadAllText(basePath + ".json"), Path.GetFileName(path));
            if (type.IsAssignableFrom(typeof(VisualTreeAsset)) && File.Exists(basePath + ".uxml"))
                return VisualTreeAsset.FromUxml(Path.GetFileName(path), File.ReadAllText(basePath + ".uxml"));
            // Any file with this base name, whatever its extension, becomes a TextAsset here.
            // Unity imports only text extensions such as .txt, .json, .bytes or .xml as text
            // assets.
            string dir = Path.GetDirectoryName(basePath);
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, Path.GetFileName(basePath) + ".*"))
                    if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(basePath) && type.IsAssignableFrom(typeof(TextAsset)))
                        return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            if (component)
                return null;
            // A missing asset of a non-component type gives a blank placeholder here, cached like
            // a real asset. Unity's Resources.Load returns null when nothing is found at the path.
            return placeholder(type, path);
        }

        static Object placeholder(Type type, string path)
        {
            if (type == typeof(GameObject))
                return newTemplate(Path.GetFileName(path));
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = path;
            return o;
        }

        internal static GameObject newTemplate(string name)
        {
            if (holder == null)
            {
                holder = new GameObject("Resources", true);
                holder.activeFlag = false;
            }
            var go = new GameObject(name, true);
            go.transform.SetParent(holder.transform, false);
            return go;
        }
    }

    /// A prefab file: {"name", "active", "position", "rotation", "scale", "components": [{"type", fields...}],
    /// "children": [...]}. Field values: numbers, strings, booleans, enum names, arrays, [x,y,z] vectors,
    /// {"asset": "Path"} for an asset, {"child": "Path/To/Child"} for an object inside the prefab, objects for
    /// serializable classes.
    internal static class Prefab
    {
        const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject load(string json, string fileName)
        {
            using var doc = JsonDocument.Parse(json);
            var fills = new List<(Component, JsonElement)>();
            var root = build(doc.RootElement, null, fileName, fills);
            foreach (var (c, data) in fills)
                foreach (var p in data.EnumerateObject())
                    if (p.Name != "type")
                        setMember(c, p.Name, p.Value, root);
            return root;
        }

        static GameObject build(JsonElement e, Transform parent, string defaultName, List<(Component, JsonElement)> fills)
        {
            string name = e.TryGetProperty("name", out var n) ? n.GetString() : defaultName;
            var go = parent == null ? Resources.newTemplate(name) : new GameObject(name, true);
            if (parent != null)
                go.transform.SetParent(parent, false);
            if (e.TryGetProperty("position", out var pos))
                go.transform.localPosition = (Vector3)convert(pos, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var rot))
                go.transform.localRotation = (Quaternion)convert(rot, typeof(Quaternion), null);
            if (e.TryGetProperty("scale", out var scale))
                go.transform.localScale = (Vector3)convert(scale, typeof(Vector3), null);
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    var type = findType(typeName) ?? throw new Exception("prefab " + defaultName + ": unknown component type " + typeName);
                    var component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                    fills.Add((component, c));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray())
                    build(child, go.transform, "GameObject", fills);
            if (e.TryGetProperty("active", out var active))
                go.activeFlag = active.GetBoolean();
            return go;
        }

        static Type findType(string name)
        {
            lock (types)
            {
                if (types.TryGetValue(name, out var known))
                    return known;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { all = ex.Types; }
                    foreach (var t in all)
                        if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t))
                        {
                            types[name] = t;
                            return t;
                        }
                }
                return null;
            }
        }

        /// <summary>
        /// A field of any visibility, serialized or not, and any writable property can be set from
        /// the file here, and a name that matches none of them throws. Unity's deserializer fills
        /// only serialized fields and ignores stored data whose field no longer exists.
        /// </summary>
        static void setMember(object target, string name, JsonElement value, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, members | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, convert(value, f.FieldType, root));
                    return;
                }
                var p = t.GetProperty(name, members | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, convert(value, p.PropertyType, root));
                    return;
                }
            }
            throw new Exception("prefab: " + target.GetType().Name + " has no field " + name);
        }

        static object convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string))
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool))
                return v.GetBoolean();
            if (t.IsPrimitive)
                return t == typeof(float) || t == typeof(double) ? Convert.ChangeType(v.GetDouble(), t) : Convert.ChangeType(v.GetInt64(), t);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (v.TryGetProperty("asset", out var asset))
                    return Resources.Load(asset.GetString(), t);
                var found = root.transform.Find(v.GetProperty("child").GetString());
                if (found == null)
                    throw new Exception("prefab " + root.name + ": no child " + v.GetProperty("child").GetString());
                if (t == typeof(GameObject))
                    return found.gameObject;
                return found.GetComponent(t);
            }
            if (t.IsArray || Serializer.isList(t))
            {
                var e = Serializer.elementType(t);
                var items = new List<object>();
                foreach (var item in v.EnumerateArray())
                    items.Add(convert(item, e, root));
                var array = Array.CreateInstance(e, items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return t.IsArray ? array : Activator.CreateInstance(t, new object[] { array });
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                var numbers = new List<double>();
                foreach (var item in v.EnumerateArray())
                    numbers.Add(item.GetDouble());
                if (t == typeof(Quaternion) && numbers.Count == 3)
                    return Quaternion.Euler((float)numbers[0], (float)numbers[1], (float)numbers[2]);
                foreach (var ctor in t.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length != numbers.Count)
                        continue;
                    var args = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                        args[i] = Convert.ChangeType(numbers[i], ps[i].ParameterType);
                    return ctor.Invoke(args);
                }
                throw new Exception("prefab: cannot make a " + t.Name + " from " + v.GetRawText());
            }
            var o = Activator.CreateInstance(t, true);
            foreach (var p in v.EnumerateObject())
                setMember(o, p.Name, p.Value, root);
            return o;
        }
    }
}
