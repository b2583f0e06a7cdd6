// Stand-in for the engine's core services (UnityEngine Input, Application, scenes, Resources, PlayerPrefs, JsonUtility, Debug): not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        // The setting GAME_PLATFORM names the platform the host plays (Android or IPhonePlayer for a phone).
        public static RuntimePlatform platform => Enum.TryParse(Environment.GetEnvironmentVariable("GAME_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int loadedLevel => EngineLoop.loadedLevel;
        public static string loadedLevelName => EngineLoop.loadedLevelName;
        public static void LoadLevel(string name) => EngineLoop.RequestLoad(EngineLoop.SceneIndex(name), name);
        public static void LoadLevel(int index) => EngineLoop.RequestLoad(index, index.ToString());
        public static AsyncOperation LoadLevelAsync(string name) => EngineLoop.RequestLoad(EngineLoop.SceneIndex(name), name);
        public static AsyncOperation LoadLevelAsync(int index) => EngineLoop.RequestLoad(index, index.ToString());
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays 1920 by 1080 unless the host sets it, while Unity reports the real size
        /// of the window or display.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + (message ?? "Null"));

        public static void LogError(object message)
        {
            string text = (message ?? "Null").ToString();
            // Besides printing, each error text is added to EngineLoop.Errors under a lock;
            // Unity's LogError keeps no such list of its own.
            lock (EngineLoop.Errors)
            {
                EngineLoop.Errors.Add(text);
            }
            Console.Error.WriteLine("Error: " + text);
        }

        public static void LogException(Exception exception) => LogError(exception);

        // Editor drawing: taken and dropped.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    // Assets the host registers under paths such as "Cars/<name>".
    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        // A root GameObject registered here becomes a prefab asset: never in the scene, kept across loads.
        public static void Register(string path, Object asset)
        {
            path = path.Trim('/');
            assets.RemoveAll(a => a.path == path);
            assets.Add((path, asset));
            if (asset is GameObject go)
            {
                EngineLoop.MakePrefab(go);
            }
        }

        public static Object Load(string path)
        {
            path = path.Trim('/');
            return assets.Where(a => a.path == path && a.asset).Select(a => a.asset).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object => As<T>(Load(path));

        // Every asset registered directly under "folder/", in registration order.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.Trim('/') + "/";
            return assets.Where(a => a.path.StartsWith(folder) && a.path.IndexOf('/', folder.Length) < 0 && a.asset)
                .Select(a => As<T>(a.asset)).Where(a => a != null).ToArray();
        }

        static T As<T>(Object asset) where T : Object => asset as T ?? (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : null);

        /// <summary>
        /// In this stub nothing is freed and the operation is returned already done, whereas Unity
        /// unloads unreferenced assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    // Kept in a JSON file (GAME_PREFS_FILE, default game_prefs.json), written at the end of a frame
    // that changed it, on Save and at exit.
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object sync = new object();
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };
        static string filePath = Environment.GetEnvironmentVariable("GAME_PREFS_FILE") is string env && env.Length > 0 ? env : "game_prefs.json";
        static Store store;
        static bool dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Flush();
        }

        internal static void Flush()
        {
            if (dirty)
                Save();
        }

        // Setting the path drops what was loaded; the new file is read on next use.
        public static string FilePath
        {
            get => filePath;
            set => Locked(() => { Flush(); (filePath, store, dirty) = (value, null, false); return true; });
        }

        static T Locked<T>(Func<T> action)
        {
            lock (sync)
            {
                if (store == null)
                {
                    store = new Store();
                    try
                    {
                        store = File.Exists(filePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(filePath), options) ?? store : store;
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + filePath + ": " + e.Message);
                    }
                }
                return action();
            }
        }

        // A key holds one value of one type; setting it drops any other.
        static bool Change(string key, Action<Store> set) => Locked(() =>
        {
            store.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
            set?.Invoke(store);
            dirty = true;
            return true;
        });

        public static int GetInt(string key, int defaultValue = 0) => Locked(() => store.ints.TryGetValue(key, out int v) ? v : defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Locked(() => store.floats.TryGetValue(key, out float v) ? v : defaultValue);
        public static string GetString(string key, string defaultValue = "") => Locked(() => store.strings.TryGetValue(key, out string v) ? v : defaultValue);
        public static void SetInt(string key, int value) => Change(key, s => s.ints[key] = value);
        public static void SetFloat(string key, float value) => Change(key, s => s.floats[key] = value);
        public static void SetString(string key, string value) => Change(key, s => s.strings[key] = value ?? "");
        public static bool HasKey(string key) => Locked(() => store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key));
        public static void DeleteKey(string key) => Change(key, null);

        public static void Save() => Locked(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath + ".tmp", JsonSerializer.Serialize(store, options));
            File.Move(filePath + ".tmp", filePath, true);
            dirty = false;
            return true;
        });
    }

    // Public and [SerializeField] fields (no properties, no Object references), through System.Text.Json.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseSerializedFields } }
        };
        static readonly JsonSerializerOptions pretty = new JsonSerializerOptions(options) { WriteIndented = true };

        static void UseSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        || typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = o => f.GetValue(o) ?? Empty(f.FieldType);
                    p.Set = (o, v) => f.SetValue(o, v);
                    info.Properties.Add(p);
                }
            }
        }

        // As the engine does, a missing array, list or [Serializable] object is written empty.
        static object Empty(Type type)
        {
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type.IsDefined(typeof(SerializableAttribute)) && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return null;
        }

        public static string ToJson(object obj, bool prettyPrint = false) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    // Fed by the host. A key down shows in the first frame after the press only; the rest holds until changed.
    public static class Input
    {
        static readonly object sync = new object();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];
        static bool touchesSet;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Scroll and acceleration are fixed at zero in this stub, unlike Unity, which reports the
        /// mouse wheel and the device's motion.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static Vector3 acceleration => Vector3.zero;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();
        public static Touch GetTouch(int index) => touchList[index];
        public static bool GetKey(KeyCode key) => Locked(() => held.Contains(key));
        public static bool GetKeyDown(KeyCode key) => Locked(() => down.Contains(key));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis the host never set gives 0 in this stub, while Unity throws an ArgumentException
        /// for an axis name not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => Locked(() => axes.TryGetValue(axisName ?? "", out float v) ? v : 0f);
        public static void SetKey(KeyCode key, bool isHeld) => Locked(() => isHeld ? held.Add(key) && pendingDown.Add(key) : held.Remove(key));
        public static void SetAxis(string axisName, float value) => Locked(() => axes[axisName] = value);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetTouches(params Touch[] list) => (touchList, touchesSet) = ((Touch[])(list ?? new Touch[0]).Clone(), true);

        static T Locked<T>(Func<T> action)
        {
            lock (sync)
            {
                return action();
            }
        }

        internal static void BeginFrame() => Locked(() =>
        {
            (down, pendingDown) = (pendingDown, down);
            pendingDown.Clear();
            // Fingers put down or moved by the host show so for one frame, then hold still.
            for (int i = 0; i < touchList.Length && !touchesSet; i++)
            {
                touchList[i].phase = TouchPhase.Stationary;
                touchList[i].deltaPosition = Vector2.zero;
            }
            touchesSet = false;
            return true;
        });

        internal static void Reset()
        {
            lock (sync)
            {
                held.Clear();
                pendingDown.Clear();
                axes.Clear();
            }
            BeginFrame();
            SetTouches();
            mousePosition = Vector3.zero;
        }
    }

    // The engine's key names and numbers.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Application.LoadLevel(sceneName);
    }
}
