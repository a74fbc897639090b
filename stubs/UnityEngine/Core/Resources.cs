// Stands in for UnityEngine.Resources, TextAsset and ResourceRequest. Text assets are the files under Resources/
// beside the game's assembly (any extension). Prefabs and art are not written: a missing asset is a blank placeholder
// of the requested type (a GameObject placeholder is an asset, outside every scene). Register is the host hook that
// supplies an asset the way the asset folder would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        readonly string path;
        readonly Type type;
        Object loaded;
        internal ResourceRequest(string path, Type type) { this.path = path; this.type = type; }
        /// <summary>The loaded asset (read before the request is done, it loads at once, as in Unity).</summary>
        public Object asset => loaded ?? (loaded = Resources.Load(path, type));
        protected override bool Poll() { _ = asset; return true; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        /// <summary>Host hook: <paramref name="asset"/> is what Load(<paramref name="path"/>) returns. A GameObject becomes an
        /// asset (outside every scene, no messages); register it before adding its components to keep Awake off the prefab.</summary>
        public static void Register(string path, Object asset)
        {
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null && go.Root.sceneData != null)
            {
                go.Root.sceneData = null;
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Coroutines.Stop(mb, c => true);
            }
            registered[path] = asset;
        }

        internal static void Reset() { registered.Clear(); cache.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (registered.TryGetValue(path, out var asset) && !Object.IsNull(asset)) return AsType(asset, type);
            if (cache.TryGetValue((path, type), out var hit) && !Object.IsNull(hit)) return hit;
            Object result = null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = FindFile(path);
                if (file != null) result = new TextAsset(File.ReadAllBytes(file));
            }
            result = result ?? Placeholder(type);
            if (result != null) result.name = Path.GetFileName(path);
            return cache[(path, type)] = result;
        }

        static Object AsType(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null && type == typeof(GameObject)) return go;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        static Object Placeholder(Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject("placeholder", null, true);
                if (type == typeof(Object) || type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                return type.IsAbstract || type.IsInterface ? null : go.AddComponent(type);
            }
            return type.IsAbstract ? null : (Object)Serialized.New(type);
        }

        static string FindFile(string path)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            var files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).ToArray();
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The registered assets and text files under <paramref name="path"/>; a folder with none holds one blank placeholder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var prefix = path.TrimEnd('/') + "/";
            var found = registered.Where(r => r.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !r.Key.Substring(prefix.Length).Contains("/"))
                .Select(r => AsType(r.Value, systemTypeInstance)).Where(a => a != null).ToList();
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
                    found.Add(Load(prefix + Path.GetFileNameWithoutExtension(f), systemTypeInstance));
            if (found.Count == 0) found.Add(Load(prefix + "placeholder", systemTypeInstance));
            var arr = (Object[])Array.CreateInstance(systemTypeInstance, found.Count);
            for (int i = 0; i < arr.Length; i++) arr[i] = found[i];
            return arr;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(path, typeof(T));
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
