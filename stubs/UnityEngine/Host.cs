// Stand-in for the Unity engine: the host program's side. The starts register scenes and assets, boot, then run
// frames driven by commands (one a line) from standard input or a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // Everything printed (Debug.Log and the host's own lines), for tests to read.
        public static readonly List<string> Output = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool Echo { get; set; } = true;
        public static bool QuitRequested { get; internal set; }
        internal static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>();
        internal static event Action<List<string>> ShowExtra;

        static Host()
        {
            Commands["wait"] = a => Wait(float.Parse(a[1], CultureInfo.InvariantCulture));
            Commands["key"] = a => Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
            Commands["net"] = a => Application.internetReachability = a[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
            Commands["show"] = a => { foreach (var line in Show()) Print(line); };
            Physics.Init();
            UIHost.Init();
        }

        public static void Print(string line)
        {
            Output.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        public static bool DebugBuild { get { return Debug.isDebugBuild; } set { Debug.isDebugBuild = value; } }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // Registers a scene builder under its path ("Assets/Scenes/Main.unity") and its name ("Main").
        public static void RegisterScene(string path, Action build)
        {
            Engine.SceneBuilders[path] = build;
            Engine.SceneBuilders[Path.GetFileNameWithoutExtension(path)] = build;
        }

        // Makes an asset loadable with Resources.Load(path).
        public static void RegisterAsset(string path, Object asset)
        {
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
            Resources.Registered[path] = asset;
        }

        sealed class Scope : IDisposable
        {
            public void Dispose() { Engine.PrefabDepth--; }
        }

        // GameObjects created inside this scope are prefabs: kept out of every scene, they get no messages.
        public static IDisposable PrefabScope()
        {
            Engine.PrefabDepth++;
            return new Scope();
        }

        public static void Boot(string scene)
        {
            QuitRequested = false;
            Engine.LoadSceneNow(scene);
            // The build holds the start's assembly and what it references, as a player holds only its own scripts.
            var build = new List<Assembly>();
            Collect(Engine.SceneBuilders[scene].Method.Module.Assembly, build);
            foreach (var asm in build)
                foreach (var type in SafeTypes(asm))
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                        {
                            try { m.Invoke(null, null); }
                            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
                        }
        }

        static void Collect(Assembly asm, List<Assembly> build)
        {
            if (build.Contains(asm) || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft")) return;
            build.Add(asm);
            foreach (var name in asm.GetReferencedAssemblies())
            {
                try { Collect(Assembly.Load(name), build); }
                catch (System.IO.IOException) {}
            }
        }

        static Type[] SafeTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        }

        public static void Frame() { Engine.Frame(); }

        public static void Wait(float seconds)
        {
            int frames = (int)Math.Round(seconds / Engine.FrameLength);
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        public static void Key(KeyCode key)
        {
            Input.KeysDown.Add(key);
            Engine.Frame();
            Input.KeysDown.Remove(key);
        }

        public static void Execute(string line)
        {
            var args = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || args[0].StartsWith("#")) return;
            if (!Commands.TryGetValue(args[0], out var command)) { Print("[Host] unknown command: " + args[0]); return; }
            try { command(args); }
            catch (Exception ex) when (!(ex is TargetInvocationException)) { Print("[Host] " + args[0] + " failed: " + ex.Message); }
        }

        // Reads commands until the end of input, then quits as the application would.
        public static void Run(TextReader input)
        {
            string line;
            while (!QuitRequested && (line = input.ReadLine()) != null) Execute(line);
            Quit();
        }

        public static void Run(string[] args)
        {
            if (args.Length > 0) using (var reader = new StreamReader(args[0])) Run(reader);
            else Run(Console.In);
        }

        public static void Quit()
        {
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Sends OnApplicationPause(paused) to every active script, as a phone does when the app goes to the background.
        public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

        // The live GameObject at "Root/Child/...", the active one first.
        public static GameObject Find(string path)
        {
            var found = Engine.AllObjects.Where(g => g.IsLive && Engine.PathOf(g) == path).ToList();
            return found.FirstOrDefault(g => g.activeInHierarchy) ?? found.FirstOrDefault();
        }

        public static List<string> Show()
        {
            var lines = new List<string>();
            foreach (var go in Engine.AllObjects.ToArray())
            {
                if (!go.IsLive || !go.activeInHierarchy) continue;
                foreach (var c in go._components.ToArray())
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    var text = c.ShowText();
                    if (text != null) lines.Add(Engine.PathOf(go) + ": " + text);
                }
            }
            ShowExtra?.Invoke(lines);
            return lines;
        }

        // Clears the engine, the assets and the input, for a new boot in the same process (tests).
        public static void Reset()
        {
            Engine.ResetAll();
            foreach (var asset in Resources.Registered.Values) asset._destroyed = true;
            Resources.Registered.Clear();
            PlayerPrefs.Forget();
            Input.KeysDown.Clear();
            Input.Touches.Clear();
            Output.Clear();
            Exceptions.Clear();
            Random.InitState(1);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            ResetHooks?.Invoke();
        }

        internal static event Action ResetHooks;
    }
}
