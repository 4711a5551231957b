// Stand-in for the Unity engine: Time, Debug, Application, PlayerPrefs, Resources, Screen and scene management.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.deltaTime; } }
        /// <summary>
        /// Returns the plain deltaTime here, while Unity's smoothDeltaTime is a smoothed value over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return Engine.deltaTime; } }
        public static float unscaledTime { get { return Engine.unscaledTime; } }
        public static float unscaledDeltaTime { get { return Engine.unscaledDeltaTime; } }
        /// <summary>
        /// Gives the same value as unscaledTime in this stub, whereas Unity's realtimeSinceStartup
        /// reads the real clock at the moment of the call.
        /// </summary>
        public static float realtimeSinceStartup { get { return Engine.unscaledTime; } }
        public static float fixedTime { get { return Engine.fixedTime; } }
        public static float fixedDeltaTime { get { return Engine.fixedDeltaTime; } set { Engine.fixedDeltaTime = value; } }
        public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
        public static int frameCount { get { return Engine.frameCount; } }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; internal set; }

        public static void Log(object message) { Host.Print(Convert.ToString(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Host.Print("[Warning] " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Host.Print("[Error] " + message); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception exception)
        {
            Host.Exceptions.Add(exception);
            Host.Print("[Exception] " + exception);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, while in Unity it is false when the editor is not in play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// platform, version, productName, identifier, absoluteURL and internetReachability have
        /// setters here, while in Unity they are read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Game";
        public static string identifier { get; set; } = "com.example.game";
        public static string absoluteURL { get; set; } = "";
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Settable from PERSISTENT_DATA_PATH (tests point it at a temporary folder).
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var p = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Only logs the request, while Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Host.Print("[Application] OpenURL " + url); }
        /// <summary>
        /// Only logs and raises a flag for the host, while Unity's Quit shuts the running player
        /// down.
        /// </summary>
        public static void Quit() { Host.Print("[Application] Quit"); Host.QuitRequested = true; }
    }

    // Persisted to prefs.txt under Application.persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _file;

        static Dictionary<string, string> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "prefs.txt");
                if (_values != null && file == _file) return _values;
                _file = file;
                _values = new Dictionary<string, string>();
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return _values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void SetString(string key, string value) { Values[key] = value; }
        /// <summary>
        /// GetInt parses whatever text is stored under the key, so a value written by SetString can
        /// be read back as an int; Unity keeps each key's type and gives the default on a type
        /// mismatch.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            File.WriteAllText(_file, sb.ToString());
        }

        internal static void Forget() { _values = null; }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
    }

    // Assets that the start registers by path, and text files under the output's Resources/ folder.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (Registered.TryGetValue(path, out var asset) && asset && type.IsInstanceOfType(asset)) return asset;
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var ext in new[] { ".xml", ".txt", ".json", ".bytes", ".csv" })
            {
                var file = Path.Combine(dir, path + ext);
                if (File.Exists(file))
                {
                    var text = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    Registered[path] = text;
                    return text;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Registered.Where(kv => kv.Key.StartsWith(path) && kv.Value is T && kv.Value).Select(kv => (T)kv.Value).Distinct().ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var all = new List<Object>(Registered.Values);
            all.AddRange(Engine.Assets);
            foreach (var go in Engine.AllObjects)
            {
                all.Add(go);
                all.AddRange(go._components);
            }
            return all.Where(o => o is T && o).Cast<T>().Distinct().ToArray();
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get { return 420; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }

        public string name { get { return _data?.name; } }
        public string path { get { return _data?.path; } }
        public int buildIndex { get { return _data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return _data != null && _data.isLoaded; } }
        public bool IsValid() { return _data != null; }

        public GameObject[] GetRootGameObjects()
        {
            var data = _data;
            return Engine.AllObjects.Where(g => !g._destroyed && g._scene == data && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }

        public static Scene GetSceneByPath(string scenePath)
        {
            return Engine.ActiveScene.path == scenePath && Engine.ActiveScene.isLoaded ? new Scene(Engine.ActiveScene) : new Scene(null);
        }

        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        /// <summary>
        /// The mode is ignored here, while Unity's Additive mode keeps the scenes already open.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestScene(sceneName); }
    }
}
