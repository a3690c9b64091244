// Stand-in for the Unity engine, written for this project: Debug (standard output), Application,
// SystemInfo (a file in persistentDataPath), Resources (assets the host registers, blank art),
// Screen, Input (no devices; keys pressed by the host), the Android bridge (absent).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[warning] ", message);
        public static void LogError(object message) => Write("[error] ", message);
        public static void LogException(Exception exception) => Write("[error] ", exception);
        /// <summary>
        /// Both overloads draw nothing here; in Unity they draw a line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17,
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unity picks a fixed folder for each platform; this stub reads GAME_DATA_DIR,
                // falls back to ./data, and creates the folder on every read.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = "./data";
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0";

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.Quit();
        }

        /// <summary>
        /// This only logs the link; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[open url] " + url);
    }

    public static class SystemInfo
    {
        // a GUID kept in a file of the data folder, so it stays the same across sessions
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id");
                lock (typeof(SystemInfo))
                {
                    if (File.Exists(file))
                    {
                        string id = File.ReadAllText(file).Trim();
                        if (id.Length > 0) return id;
                    }
                    string nid = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, nid);
                    return nid;
                }
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Blanks = new Dictionary<string, Object>();

        /// <summary>Engine stand-in only: the asset that Resources.Load(path) returns (a prefab from
        /// EngineLoop.CreatePrefab, or any other asset). Registering again replaces it.</summary>
        public static void Register(string path, Object asset) => s_Registered[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            if (path != null && s_Registered.TryGetValue(path, out Object asset) && asset)
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogWarning("Resources.Load: nothing registered at '" + path + "'");
                return null;
            }
            // Unity returns null for any path that has no asset. Here, types other than Object,
            // GameObject and components get a blank from EngineLoop instead, cached by type name
            // and path so that repeat calls return the same object.
            string key = type.FullName + ":" + path;
            if (s_Blanks.TryGetValue(key, out Object blank)) return blank;
            Type concrete = type == typeof(Texture) ? typeof(Texture2D) : type;
            if (concrete.IsAbstract) return null;
            blank = EngineLoop.BlankAsset(concrete, path);
            s_Blanks[key] = blank;
            return blank;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed portrait size; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
    }

    // No input devices: no touches, no mouse position. The host presses keys with PressKey and
    // releases a tap with ReleaseMouseButton.
    public static class Input
    {
        static readonly object s_Lock = new object();
        static HashSet<KeyCode> s_Queued = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static bool s_MouseUp;

        /// <summary>Engine stand-in only: GetKeyDown(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            lock (s_Lock) s_Queued.Add(key);
        }

        /// <summary>Engine stand-in only: a tap released now; GetMouseButtonUp(0) is true for the rest of this frame.</summary>
        public static void ReleaseMouseButton()
        {
            lock (s_Lock) s_MouseUp = true;
        }

        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Down = s_Queued;
                s_Queued = new HashSet<KeyCode>();
                s_MouseUp = false;
            }
        }

        internal static void Reset()
        {
            lock (s_Lock)
            {
                s_Down = new HashSet<KeyCode>();
                s_Queued = new HashSet<KeyCode>();
                s_MouseUp = false;
            }
        }

        public static bool GetKeyDown(KeyCode key) { lock (s_Lock) return s_Down.Contains(key); }
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) { lock (s_Lock) return button == 0 && s_MouseUp; }
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => new Touch();
    }

    public static class LayerMask
    {
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(s_Names, layerName);
            return i >= 0 && layerName.Length > 0 ? i : -1;
        }
    }

    // The Java bridge exists on Android only, as in the real engine on other platforms.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("AndroidJavaObject '" + className + "': Java classes exist on Android only");
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default(T);
        public T Get<T>(string fieldName) => default(T);
        public T GetStatic<T>(string fieldName) => default(T);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
