// Stand-in for the Firebase Realtime Database Unity SDK (namespace Firebase.Database): the
// server's tree is kept in the JSON file <UnityEngine.Host.SocialPath>/firebase.json, beside the
// Facebook graph and apart from the device's data, so a cloud copy outlives a fresh install.
//
// Schema: the file is the database tree itself, one JSON object, e.g. as the game writes it
// { "<facebookId>": { "session_id": "...", "open_level": 3, "coin": 100, "single_booster": 3,
//     "horizontal_booster": 3, "vertical_booster": 3, "show_ad": 1,
//     "level_statistics": { "level_1": { "star": 3, "score": 1200 } } } }
// A missing file is an empty tree. As in Firebase, empty objects and nulls are not stored and
// whole numbers come back as long (other numbers as double); objects come back as
// Dictionary<string,object>, arrays as List<object>.
// Writes are applied in call order when called; the returned tasks are already complete.
// No security rules: any reference may be read or written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        static readonly FirebaseDatabase instance = new FirebaseDatabase();
        public static FirebaseDatabase DefaultInstance { get { return instance; } }
        public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }
    }

    public class Query
    {
        internal readonly string[] Path;
        internal Query(string[] path) { Path = path; }

        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.FromResult(new DataSnapshot(Path.LastOrDefault(), Store.Get(Path)));
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path) { }

        public string Key { get { return Path.LastOrDefault(); } }

        /// <summary>The path may hold several keys separated by '/'.</summary>
        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(Path.Concat(Store.Split(pathString)).ToArray());
        }

        /// <summary>Replaces the node (null removes it).</summary>
        public Task SetValueAsync(object value)
        {
            Store.Set(Path, value);
            return Task.CompletedTask;
        }
    }

    public class DataSnapshot
    {
        internal DataSnapshot(string key, object value)
        {
            Key = key;
            Value = value;
        }
        public string Key { get; private set; }
        /// <summary>Null when the node is missing.</summary>
        public object Value { get; private set; }
        public bool Exists { get { return Value != null; } }

        /// <summary>Never null; a missing child has a null Value.</summary>
        public DataSnapshot Child(string path)
        {
            string key = Key;
            object v = Value;
            foreach (string k in Store.Split(path))
            {
                key = k;
                Dictionary<string, object> d = v as Dictionary<string, object>;
                if (d == null || !d.TryGetValue(k, out v)) v = null;
            }
            return new DataSnapshot(key, v);
        }
    }

    internal static class Store
    {
        static readonly object gate = new object();

        static string FilePath { get { return System.IO.Path.Combine(UnityEngine.Host.SocialPath, "firebase.json"); } }

        internal static string[] Split(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static object Get(string[] path)
        {
            lock (gate)
            {
                object v = Load();
                foreach (string k in path)
                {
                    Dictionary<string, object> d = v as Dictionary<string, object>;
                    if (d == null || !d.TryGetValue(k, out v)) return null;
                }
                return v;
            }
        }

        internal static void Set(string[] path, object value)
        {
            object normal = Normalize(value);
            lock (gate)
            {
                object root = SetIn(Load(), path, 0, normal) ?? new Dictionary<string, object>();
                Directory.CreateDirectory(UnityEngine.Host.SocialPath);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(root, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        static object SetIn(object node, string[] path, int i, object value)
        {
            if (i == path.Length) return value;
            Dictionary<string, object> d = node as Dictionary<string, object> ?? new Dictionary<string, object>();
            object child;
            d.TryGetValue(path[i], out child);
            child = SetIn(child, path, i + 1, value);
            if (child == null) d.Remove(path[i]);
            else d[path[i]] = child;
            return d.Count == 0 ? null : d;
        }

        static object Load()
        {
            if (!File.Exists(FilePath)) return null;
            string text = File.ReadAllText(FilePath);
            return string.IsNullOrWhiteSpace(text) ? null : MiniJSON.Json.Deserialize(text);
        }

        /// <summary>The value as the server keeps it: long, double, string, bool, Dictionary, List; empty means null.</summary>
        static object Normalize(object value)
        {
            if (value == null || value is string || value is bool) return value;
            if (value is char) return value.ToString();
            IDictionary dict = value as IDictionary;
            if (dict != null)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (DictionaryEntry e in dict)
                {
                    object v = Normalize(e.Value);
                    if (v != null) d[e.Key.ToString()] = v;
                }
                return d.Count == 0 ? null : d;
            }
            IList list = value as IList;
            if (list != null)
            {
                List<object> l = list.Cast<object>().Select(Normalize).ToList();
                return l.Count == 0 ? null : l;
            }
            if (value is float || value is double || value is decimal)
            {
                double x = Convert.ToDouble(value);
                return x == Math.Floor(x) && Math.Abs(x) < 9e18 ? (object)(long)x : x;
            }
            if (value is IConvertible && !(value is Enum)) return Convert.ToInt64(value);
            throw new ArgumentException("Invalid type " + value.GetType() + " for a database value");
        }
    }
}
