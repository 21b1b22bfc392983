// Stand-in for the Unity engine's services (Time, Input, Application, PlayerPrefs, Resources, TextAsset,
// Debug, SystemInfo, QualitySettings, Analytics) (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)World.time;
        public static float deltaTime => Host.FrameTime;
        /// <summary>
        /// This returns the same clock as time. In Unity it is real elapsed time, independent of
        /// Time.timeScale.
        /// </summary>
        public static float realtimeSinceStartup => (float)World.time;
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290,
        F10 = 291, F11 = 292, F12 = 293, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        internal static Vector2 pendingPos;
        internal static bool pendingHeld, pendingDown, pendingUp;
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static Vector2 pos;
        static bool held, down, up;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        internal static void BeginFrame()
        {
            pos = pendingPos; held = pendingHeld; down = pendingDown; up = pendingUp;
            pendingDown = pendingUp = false;
            lock (pendingKeys) { keysDown.Clear(); keysDown.UnionWith(pendingKeys); pendingKeys.Clear(); }
        }
        internal static void ResetAll()
        {
            pendingPos = pos = Vector2.zero;
            pendingHeld = pendingDown = pendingUp = held = down = up = false;
            lock (pendingKeys) pendingKeys.Clear();
            keysDown.Clear();
        }

        /// <summary>
        /// No touch input exists in this stub: touchSupported is false and touchCount is 0,
        /// whatever the platform.
        /// </summary>
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static Vector3 mousePosition => pos;
        /// <summary>
        /// Only button 0 is ever reported, so buttons 1 and 2 always give false here and in the two
        /// methods below, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }


    public static class Application
    {
        public static string persistentDataPath
        {
            get { string p = Host.DataPath; Directory.CreateDirectory(p); return p; }
        }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// This is always LinuxPlayer, whatever machine runs the code.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Host.QuitRequested = true; }
        /// <summary>
        /// This only writes a line through Host.Write and opens nothing, unlike Unity, which hands
        /// the URL to the system.
        /// </summary>
        public static void OpenURL(string url) { Host.Write("OpenURL " + url); }
    }


    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        internal static void ResetCache() { values = null; loadedFrom = null; }

        static string FilePath => Path.Combine(Host.DataPath, "prefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null && loadedFrom == Host.DataPath) return values;
                values = new Dictionary<string, object>();
                loadedFrom = Host.DataPath;
                if (File.Exists(FilePath))
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                    foreach (var section in doc.RootElement.EnumerateObject())
                        foreach (var p in section.Value.EnumerateObject())
                        {
                            if (section.Name == "ints") values[p.Name] = p.Value.GetInt32();
                            else if (section.Name == "floats") values[p.Name] = p.Value.GetSingle();
                            else values[p.Name] = p.Value.GetString();
                        }
                }
                return values;
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static void Save()
        {
            var ints = new SortedDictionary<string, int>(StringComparer.Ordinal);
            var floats = new SortedDictionary<string, float>(StringComparer.Ordinal);
            var strings = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var kv in Values)
            {
                if (kv.Value is int i) ints[kv.Key] = i;
                else if (kv.Value is float f) floats[kv.Key] = f;
                else strings[kv.Key] = (string)kv.Value;
            }
            var all = new Dictionary<string, object> { { "ints", ints }, { "floats", floats }, { "strings", strings } };
            Directory.CreateDirectory(Host.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }
        public string text => content;
        public override string ToString() => content;
    }

    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (World.resources.TryGetValue(path, out var asset) && asset)
            {
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
                return null;
            }
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (var ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" })
            {
                string file = Path.Combine(Host.ResourcesPath, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Write(Str(message));
        /// <summary>
        /// The context object is ignored, and the message is logged as in the one-argument
        /// overload.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Host.Write("Warning: " + Str(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Host.Write("Error: " + Str(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Host.Write("Exception: " + e);
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + Str(message)); }
        static string Str(object m) => m == null ? "Null" : m.ToString();
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Host.DeviceId;
        /// <summary>
        /// These are fixed values, not queries of the device. SupportsTextureFormat accepts exactly
        /// the four listed formats.
        /// </summary>
        public static string graphicsDeviceName => "Stand-in GPU";
        public static int maxTextureSize => 4096;
        public static int systemMemorySize => 4096;
        public static bool SupportsTextureFormat(TextureFormat format) => format == TextureFormat.ARGB32 || format == TextureFormat.RGBA32 || format == TextureFormat.RGB24 || format == TextureFormat.ETC2_RGBA8;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// Nothing is sent: each event becomes a text line through Host.Write, and Ok is returned
        /// even when enabled is false.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Host.Write("Analytics.CustomEvent " + customEventName);
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var parts = new List<string>();
            if (eventData != null) foreach (var kv in eventData) parts.Add(kv.Key + "=" + kv.Value);
            Host.Write("Analytics.CustomEvent " + customEventName + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult FlushEvents()
        {
            Host.Write("Analytics.FlushEvents");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Networking
{
    // The game imports this namespace and uses nothing from it.
    internal static class NetworkingNamespace { }
}
