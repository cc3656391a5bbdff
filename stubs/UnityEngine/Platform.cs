// Stand-in for the Unity engine (UnityEngine): the phone's side. Input as on a phone (touches from
// the host, the mouse simulated from the first touch, keys the host presses), the screen, the
// application's folders, PlayerPrefs kept in a file, JsonUtility over Newtonsoft.Json, Debug on
// standard output and the Android intent that carries the launch link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        public float deltaTime { get; set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        static Touch[] nextTouches = new Touch[0];
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static bool mouseDown, mouseHeld, mouseUp;

        public static bool touchSupported => true;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>The host's touches for the next frame (empty when no finger is down).</summary>
        public static void SetTouches(params Touch[] t) => nextTouches = t;
        /// <summary>The host presses a key: GetKeyDown is true during the next frame.</summary>
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        internal static void BeginFrame()
        {
            touches = nextTouches;
            nextTouches = touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
            keysDown.Clear();
            foreach (var k in nextKeys) keysDown.Add(k);
            nextKeys.Clear();
            mouseDown = mouseUp = false;
            if (touches.Length > 0)
            {
                var t = touches[0];
                mousePosition = t.position;
                mouseDown = t.phase == TouchPhase.Began;
                mouseUp = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                mouseHeld = !mouseUp;
            }
            else mouseHeld = false;
        }
        internal static void EndFrame() { }
        internal static void Reset()
        {
            touches = new Touch[0]; nextTouches = new Touch[0];
            keysDown.Clear(); nextKeys.Clear();
            mouseDown = mouseHeld = mouseUp = false;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The value is only stored in this stub, while Unity applies it to the device's screen
        /// dimming.
        /// </summary>
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// The fullscreen argument is ignored here, unlike Unity, which also switches the
        /// fullscreen mode.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public static string persistentDataPath { get; private set; } = Path.Combine(Path.GetTempPath(), "viewer-data");
        public static string streamingAssetsPath { get; private set; } = "StreamingAssets";
        public static int targetFrameRate { get; set; }
        public static RuntimePlatform platform => RuntimePlatform.Android;

        /// <summary>Set by the host: the data folder and the bundled StreamingAssets folder.</summary>
        public static void SetPaths(string persistent, string streaming)
        {
            persistentDataPath = Path.GetFullPath(persistent);
            streamingAssetsPath = Path.GetFullPath(streaming);
            Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Reload();
        }

        /// <summary>
        /// The link is only printed in this stub, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } = MakeId();
        static string MakeId()
        {
            string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            var hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Reload()
        {
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int def) => values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : def;
        /// <summary>
        /// Every set writes the whole file at once in this stub, while Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static float GetFloat(string key, float def = 0) => values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : def;
        public static void SetFloat(string key, float value) { values[key] = value; Save(); }
        public static string GetString(string key, string def = "") => values.TryGetValue(key, out var v) ? Convert.ToString(v) : def;
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Error = (s, e) => e.ErrorContext.Handled = true,
        };
        /// <summary>
        /// Errors are swallowed and properties are filled here, unlike Unity's JsonUtility, which
        /// throws on malformed JSON and sets only serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    /// <summary>The Android activity's intent: getDataString is the launch link the host started with.</summary>
    public class AndroidJavaObject
    {
        /// <summary>The launch link the app was started with, or null.</summary>
        public static string LaunchLink { get; set; }
        readonly string kind;
        internal AndroidJavaObject(string kind) { this.kind = kind; }
        public T Call<T>(string method, params object[] args)
        {
            object result = (kind, method) switch
            {
                ("activity", "getIntent") => new AndroidJavaObject("intent"),
                ("intent", "getDataString") => LaunchLink,
                _ => null,
            };
            return (T)result;
        }
        /// <summary>
        /// Calls without a result do nothing in this stub, unlike Unity, which invokes the Java
        /// method.
        /// </summary>
        public void Call(string method, params object[] args) { }
        public T GetStatic<T>(string field) => (T)(object)(field == "currentActivity" ? new AndroidJavaObject("activity") : null);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base("class") { }
    }
}
