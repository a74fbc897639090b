// Stands in for UnityEngine.Application, PlayerPrefs and Debug. Settings come from environment variables:
// GAME_DATA_PATH (persistentDataPath; else a folder under the user's home) and GAME_VERSION (default "1.0").
// PlayerPrefs live in a JSON file under persistentDataPath; Debug writes to the console.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Unity reads the version from the player settings; this stub uses GAME_VERSION or a fixed
        /// default.
        /// </summary>
        public static string version => Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0";
        public static string identifier => "com.game.racing";
        /// <summary>
        /// Always true, unlike Unity, where it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Settable here, as are the next two; in Unity these three are read-only values that come
        /// from the device.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Every URL the game asked to open, in order (for tests).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Records and logs the URL; unlike Unity, nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("[Application] OpenURL " + url); }

        /// <summary>Set when the game asks to quit (the host decides what to do).</summary>
        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Only sets QuitRequested, whereas Unity closes the player.
        /// </summary>
        public static void Quit() { QuitRequested = true; Debug.Log("[Application] Quit"); }

        internal static void Reset()
        {
            OpenedUrls.Clear(); QuitRequested = false; targetFrameRate = -1;
            platform = RuntimePlatform.Android; systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file, setting;

        /// <summary>Loaded lazily, and again when GAME_DATA_PATH changes (tests point it at a new folder).</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                var now = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (values != null && setting == now) return values;
                setting = now;
                file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                values = new Dictionary<string, object>();
                if (File.Exists(file))
                    foreach (var p in JObject.Parse(File.ReadAllText(file)).Properties())
                        values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                            : p.Value.Type == JTokenType.Float ? p.Value.Value<float>() : (object)p.Value.Value<string>();
                return values;
            }
        }
        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        /// <summary>
        /// Each change is written to disk at once, while Unity holds changes in memory until Save
        /// or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(file, o.ToString(Formatting.Indented));
        }
        internal static void Reset() { values = null; file = setting = null; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(null, message);
        public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        static readonly object gate = new object();
        static void Write(string level, object message)
        {
            var text = message is Object o && Object.IsNull(o) ? "Null" : message?.ToString() ?? "Null";
            lock (gate) Console.Out.WriteLine(level == null ? text : $"[{level}] {text}");
        }
    }
}
