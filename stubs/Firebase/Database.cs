// Stands in for the Firebase Realtime Database client (Firebase.Database): references, queries
// (OrderByChild, LimitToLast, EqualTo), snapshots with Firebase's value shapes
// (Dictionary<string, object>, List<object>, long, double, string, bool) and ValueChanged, all over
// the JSON tree of DatabaseStore. Tasks complete on the frame loop (UnityEngine.Engine.MainScheduler).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference(string.Empty);

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(string.Join("/", DatabaseStore.Split(path)));
        }

        /// <summary>
        /// Here tasks run on the frame loop's scheduler, whereas the Firebase SDK completes them
        /// off the main thread, which is why its Unity extensions offer ContinueWithOnMainThread.
        /// </summary>
        internal static Task<T> OnLoop<T>(Func<T> work)
        {
            return Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.None, UnityEngine.Engine.MainScheduler);
        }
    }

    public class Query
    {
        internal readonly string Path;
        internal string OrderChild;
        internal int? Last;
        internal bool HasEqualTo;
        internal JToken EqualToValue;

        internal Query(string path)
        {
            Path = path;
        }

        internal bool IsFiltered => OrderChild != null || Last.HasValue || HasEqualTo;

        internal string Spec => Path + "|" + OrderChild + "|" + Last + "|" + HasEqualTo + "|" + EqualToValue;

        Query copy()
        {
            return new Query(Path) { OrderChild = OrderChild, Last = Last, HasEqualTo = HasEqualTo, EqualToValue = EqualToValue };
        }

        public Query OrderByChild(string path)
        {
            var q = copy();
            q.OrderChild = path;
            return q;
        }

        public Query LimitToLast(int limit)
        {
            var q = copy();
            q.Last = limit;
            return q;
        }

        /// <summary>
        /// Only the numeric overload exists in this stub; Firebase's Query also has EqualTo for
        /// string and bool values, and forms that take a key.
        /// </summary>
        public Query EqualTo(double value)
        {
            var q = copy();
            q.HasEqualTo = true;
            q.EqualToValue = new JValue(value);
            return q;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            return FirebaseDatabase.OnLoop(() => DatabaseStore.Snapshot(this));
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { DatabaseStore.Listen(this, value); }
            remove { DatabaseStore.Unlisten(this, value); }
        }
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(string path) : base(path)
        {
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(string.Join("/", DatabaseStore.Split(Path).Concat(DatabaseStore.Split(pathString))));
        }

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            JToken value;
            try
            {
                value = string.IsNullOrEmpty(jsonValue) ? null : DatabaseStore.Parse(jsonValue);
            }
            catch (JsonException e)
            {
                return FirebaseDatabase.OnLoop<bool>(() => throw new InvalidOperationException("Invalid JSON: " + e.Message));
            }
            DatabaseStore.Set(Path, value);
            return FirebaseDatabase.OnLoop(() => true);
        }

        public Task RemoveValueAsync()
        {
            DatabaseStore.Set(Path, null);
            return FirebaseDatabase.OnLoop(() => true);
        }
    }

    public sealed class DataSnapshot
    {
        readonly JToken token;
        readonly List<string> order;

        internal DataSnapshot(string key, JToken token, List<string> order = null)
        {
            Key = key;
            this.token = token;
            this.order = order;
        }

        public string Key { get; }

        public object Value => convert(token);

        public long ChildrenCount => Children.LongCount();

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                IEnumerable<string> keys;
                if (order != null)
                    keys = order;
                else if (token is JObject obj)
                    keys = obj.Properties().Select(p => p.Name).OrderBy(k => k, Comparer<string>.Create(DatabaseStore.CompareKeys));
                else if (token is JArray arr)
                    keys = Enumerable.Range(0, arr.Count).Where(i => arr[i].Type != JTokenType.Null).Select(i => i.ToString());
                else
                    keys = Enumerable.Empty<string>();
                return keys.Select(Child).ToList();
            }
        }

        public bool HasChild(string path)
        {
            return Child(path).token != null;
        }

        public DataSnapshot Child(string path)
        {
            var segments = DatabaseStore.Split(path);
            JToken node = segments.Aggregate(token, DatabaseStore.childOf);
            return new DataSnapshot(segments.Length > 0 ? segments[segments.Length - 1] : Key, node);
        }

        public string GetRawJsonValue()
        {
            return token?.ToString(Formatting.None);
        }

        static object convert(JToken t)
        {
            if (t == null) return null;
            switch (t.Type)
            {
                case JTokenType.Object:
                    return ((JObject)t).Properties().ToDictionary(p => p.Name, p => convert(p.Value));
                case JTokenType.Array:
                    return t.Select(convert).ToList();
                case JTokenType.Integer:
                    return t.Value<long>();
                case JTokenType.Float:
                    double d = t.Value<double>();
                    return Math.Floor(d) == d && Math.Abs(d) < 9e15 ? (object)(long)d : d;
                case JTokenType.Boolean:
                    return t.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return t.ToString();
            }
        }

        public override string ToString()
        {
            return "DataSnapshot { key = " + Key + ", value = " + GetRawJsonValue() + " }";
        }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
    }
}
