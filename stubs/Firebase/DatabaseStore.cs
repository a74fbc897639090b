// Stands in for the Firebase Realtime Database server: one JSON tree (Newtonsoft), loaded from the
// file named by the environment variable FIREBASE_DB_FILE (an empty tree when it is unset or the
// file is missing; reloaded when the variable or the file changes) and written back after each
// change. As in Firebase, null and empty values are not stored. Thread-safe (the back-end
// stand-in writes from its listener thread); ValueChanged listeners are told on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    internal static class DatabaseStore
    {
        static readonly object gate = new object();
        static JObject root = new JObject();
        static string loadedPath;
        static DateTime loadedStamp;

        class Listener
        {
            public Query Query;
            public EventHandler<ValueChangedEventArgs> Handler;
            public string LastJson;
            public bool Told;
        }
        static readonly List<Listener> listeners = new List<Listener>();

        /// <summary>Parses JSON keeping strings as written (no date conversion).</summary>
        internal static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.ReadFrom(reader);
                if (reader.Read() && reader.TokenType != JsonToken.Comment)
                    throw new JsonReaderException("Additional text after the JSON value.");
                return token;
            }
        }

        internal static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static void sync()
        {
            string path = Environment.GetEnvironmentVariable("FIREBASE_DB_FILE");
            if (string.IsNullOrEmpty(path))
            {
                if (loadedPath != null)
                {
                    root = new JObject();
                    loadedPath = null;
                }
                return;
            }
            DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (path == loadedPath && stamp == loadedStamp)
                return;
            root = new JObject();
            if (File.Exists(path))
            {
                string text = File.ReadAllText(path);
                if (!string.IsNullOrWhiteSpace(text))
                    root = Prune(Parse(text)) as JObject ?? new JObject();
            }
            loadedPath = path;
            loadedStamp = stamp;
        }

        static void save()
        {
            if (loadedPath == null)
                return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(loadedPath));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(loadedPath, root.ToString(Formatting.Indented));
            loadedStamp = File.GetLastWriteTimeUtc(loadedPath);
        }

        /// <summary>Drops nulls and empty objects/arrays, as Firebase does not store them.</summary>
        internal static JToken Prune(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return null;
            if (token is JObject obj)
            {
                var result = new JObject();
                foreach (var p in obj.Properties())
                {
                    var v = Prune(p.Value);
                    if (v != null)
                        result[p.Name] = v;
                }
                return result.Count > 0 ? result : null;
            }
            if (token is JArray arr)
            {
                var result = new JArray();
                foreach (var item in arr)
                    result.Add(Prune(item) ?? JValue.CreateNull());
                return result.Any(t => t.Type != JTokenType.Null) ? result : null;
            }
            return token.DeepClone();
        }

        internal static JToken childOf(JToken node, string key)
        {
            if (node is JObject obj)
                return obj[key];
            if (node is JArray arr && int.TryParse(key, out int i) && i >= 0 && i < arr.Count)
                return arr[i].Type == JTokenType.Null ? null : arr[i];
            return null;
        }

        static JToken find(string[] segments)
        {
            return segments.Aggregate((JToken)root, childOf);
        }

        /// <summary>A copy of the value at path, or null when nothing is stored there.</summary>
        internal static JToken Get(string path)
        {
            lock (gate)
            {
                sync();
                return find(Split(path))?.DeepClone();
            }
        }

        /// <summary>Replaces the value at path (null removes it), saves the tree and tells listeners.</summary>
        internal static void Set(string path, JToken value)
        {
            var segments = Split(path);
            lock (gate)
            {
                sync();
                value = Prune(value);
                if (segments.Length == 0)
                {
                    // A root value that is not an object leaves an empty tree in this stub, while
                    // Firebase can hold a single string, number or boolean at the root.
                    root = value as JObject ?? new JObject();
                }
                else
                {
                    setAt(root, segments, 0, value);
                }
                save();
            }
            notify(segments);
        }

        /// <summary>Writes value under node; returns false when node is left empty.</summary>
        static bool setAt(JToken node, string[] segments, int index, JToken value)
        {
            string key = segments[index];
            bool last = index == segments.Length - 1;
            if (node is JArray arr && int.TryParse(key, out int i) && i >= 0)
            {
                while (arr.Count <= i)
                    arr.Add(JValue.CreateNull());
                if (last)
                {
                    arr[i] = value ?? JValue.CreateNull();
                }
                else
                {
                    var child = arr[i] as JContainer;
                    if (child == null)
                    {
                        if (value == null) return arr.Any(t => t.Type != JTokenType.Null);
                        arr[i] = child = new JObject();
                    }
                    if (!setAt(child, segments, index + 1, value))
                        arr[i] = JValue.CreateNull();
                }
                while (arr.Count > 0 && arr[arr.Count - 1].Type == JTokenType.Null)
                    arr.RemoveAt(arr.Count - 1);
                return arr.Count > 0;
            }
            // Under a stored array, a key that is not a non-negative integer reaches this point
            // with a null obj, so the write is dropped in this stub; Firebase keeps arrays as
            // objects with integer keys and stores such a key beside them.
            var obj = node as JObject;
            if (obj == null)
                return true;
            if (last)
            {
                if (value == null) obj.Remove(key);
                else obj[key] = value;
            }
            else
            {
                var child = obj[key] as JContainer;
                if (child == null)
                {
                    if (value == null) return obj.Count > 0;
                    obj[key] = child = new JObject();
                }
                if (!setAt(child, segments, index + 1, value))
                    obj.Remove(key);
            }
            return obj.Count > 0;
        }

        /// <summary>The node at the query's path as a snapshot, its children chosen and ordered by the query.</summary>
        internal static DataSnapshot Snapshot(Query query)
        {
            lock (gate)
            {
                sync();
                var segments = Split(query.Path);
                var node = find(segments);
                string key = segments.Length > 0 ? segments[segments.Length - 1] : null;
                if (!query.IsFiltered || !(node is JContainer))
                    return new DataSnapshot(key, node?.DeepClone());
                var children = new List<KeyValuePair<string, JToken>>();
                if (node is JObject obj)
                    foreach (var p in obj.Properties())
                        children.Add(new KeyValuePair<string, JToken>(p.Name, p.Value));
                else
                    for (int i = 0; i < ((JArray)node).Count; i++)
                        if (node[i].Type != JTokenType.Null)
                            children.Add(new KeyValuePair<string, JToken>(i.ToString(), node[i]));
                Func<KeyValuePair<string, JToken>, JToken> orderValue = c =>
                    query.OrderChild == null ? null : Split(query.OrderChild).Aggregate(c.Value, childOf);
                var ordered = children.OrderBy(orderValue, Comparer<JToken>.Create(CompareValues))
                    .ThenBy(c => c.Key, Comparer<string>.Create(CompareKeys)).ToList();
                if (query.HasEqualTo)
                    ordered = ordered.Where(c => CompareValues(orderValue(c), query.EqualToValue) == 0).ToList();
                if (query.Last.HasValue && ordered.Count > query.Last.Value)
                    ordered = ordered.Skip(ordered.Count - query.Last.Value).ToList();
                var result = new JObject();
                foreach (var c in ordered)
                    result[c.Key] = c.Value.DeepClone();
                return new DataSnapshot(key, result.Count > 0 ? result : null, ordered.Select(c => c.Key).ToList());
            }
        }

        /// <summary>Firebase's key order: keys that are 32-bit integers first, by number, then the rest.</summary>
        internal static int CompareKeys(string a, string b)
        {
            bool ai = int.TryParse(a, out int an), bi = int.TryParse(b, out int bn);
            if (ai && bi) return an.CompareTo(bn);
            if (ai != bi) return ai ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        /// <summary>Firebase's value order: null, false, true, numbers, strings, objects.</summary>
        static int CompareValues(JToken a, JToken b)
        {
            int ra = rank(a), rb = rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            switch (ra)
            {
                case 3: return a.Value<double>().CompareTo(b.Value<double>());
                case 4: return string.CompareOrdinal(a.Value<string>(), b.Value<string>());
                default: return 0;
            }
        }

        static int rank(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return 0;
            switch (t.Type)
            {
                case JTokenType.Boolean: return t.Value<bool>() ? 2 : 1;
                case JTokenType.Integer:
                case JTokenType.Float: return 3;
                case JTokenType.String: return 4;
                default: return 5;
            }
        }

        internal static void Listen(Query query, EventHandler<ValueChangedEventArgs> handler)
        {
            if (handler == null) return;
            var listener = new Listener { Query = query, Handler = handler };
            lock (gate) listeners.Add(listener);
            tell(listener);
        }

        internal static void Unlisten(Query query, EventHandler<ValueChangedEventArgs> handler)
        {
            lock (gate)
            {
                int i = listeners.FindIndex(l => l.Handler == handler && l.Query.Spec == query.Spec);
                if (i >= 0) listeners.RemoveAt(i);
            }
        }

        static void notify(string[] changed)
        {
            List<Listener> affected;
            lock (gate)
            {
                affected = listeners.Where(l =>
                {
                    var at = Split(l.Query.Path);
                    int n = Math.Min(at.Length, changed.Length);
                    for (int i = 0; i < n; i++)
                        if (at[i] != changed[i]) return false;
                    return true;
                }).ToList();
            }
            foreach (var l in affected)
                tell(l);
        }

        /// <summary>On the frame loop: raises the listener's event when its value differs from the last one it was given.</summary>
        static void tell(Listener listener)
        {
            Task.Factory.StartNew(() =>
            {
                DataSnapshot snapshot;
                lock (gate)
                {
                    if (!listeners.Contains(listener)) return;
                    snapshot = Snapshot(listener.Query);
                    string json = snapshot.GetRawJsonValue() + "|" + string.Join(",", snapshot.Children.Select(c => c.Key));
                    if (listener.Told && json == listener.LastJson) return;
                    listener.Told = true;
                    listener.LastJson = json;
                }
                try
                {
                    listener.Handler(listener.Query, new ValueChangedEventArgs(snapshot));
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }, CancellationToken.None, TaskCreationOptions.None, UnityEngine.Engine.MainScheduler);
        }
    }
}
