// Stand-in for the Unity engine: the player loop (messages, coroutines, destroy, scenes, Instantiate) that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string name, path;
        public int buildIndex;
        public bool isLoaded = true;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal static readonly List<Object> Assets = new List<Object>();
        static readonly List<Component> _components = new List<Component>();
        static Component[] _sorted;
        static readonly List<Component> _pendingWake = new List<Component>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> _timedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();
        /// <summary>
        /// Scenes here are C# builders keyed by name or path rather than scene assets, and loading
        /// a scene runs its builder.
        /// </summary>
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        internal static SceneData ActiveScene = new SceneData { name = "", path = "", buildIndex = -1 };
        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", path = "", buildIndex = -1 };
        internal static int Building;
        internal static int PrefabDepth;
        static string _pendingScene;
        static AsyncOperation _pendingSceneOp;

        // Frame time, advanced by Frame().
        internal static float time, deltaTime, unscaledTime, unscaledDeltaTime, fixedTime, timeScale = 1f, fixedDeltaTime = 0.02f, levelLoadTime;
        internal static int frameCount;
        /// <summary>
        /// Every frame here advances time by exactly 1/60 s, unlike Unity, where deltaTime follows
        /// the real time each frame took.
        /// </summary>
        internal const float FrameLength = 1f / 60f;

        // Hooks for the other parts of the stand-in.
        internal static event Action FixedStepped;
        internal static event Action BeforeUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action GUIPass;
        internal static event Action EndOfFrame;

        internal static SceneData NewObjectScene { get { return PrefabDepth > 0 ? null : ActiveScene; } }

        internal static void Register(GameObject go) { AllObjects.Add(go); }

        internal static void ResetAll()
        {
            foreach (var go in AllObjects.ToArray()) if (!go._destroyed && go.transform.parent == null) DestroyNow(go);
            foreach (var asset in Assets) asset._destroyed = true;
            AllObjects.Clear(); Assets.Clear(); _components.Clear(); _sorted = null; _pendingWake.Clear(); _coroutines.Clear();
            _destroyQueue.Clear(); _timedDestroys.Clear(); SceneBuilders.Clear();
            ActiveScene = new SceneData { name = "", path = "", buildIndex = -1 };
            Building = PrefabDepth = 0; _pendingScene = null; _pendingSceneOp = null;
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0; timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0;
        }

        // ---- execution order and messages ----

        internal static int OrderOf(Type t)
        {
            if (!_orders.TryGetValue(t, out var order)) _orders[t] = order = ReadOrder(t);
            return order;
        }

        /// <summary>
        /// Only a DefaultExecutionOrder attribute, or one named ExecutionOrderAttribute, sets the
        /// order here, and Unity's Script Execution Order project settings have no effect.
        /// </summary>
        static int ReadOrder(Type t)
        {
            foreach (var a in t.GetCustomAttributes(true))
            {
                var at = a.GetType();
                if (at.Name == "DefaultExecutionOrder" || at.Name == "ExecutionOrderAttribute")
                {
                    var m = (MemberInfo)at.GetProperty("order") ?? at.GetField("order");
                    if (m is PropertyInfo p) return (int)p.GetValue(a);
                    if (m is FieldInfo f) return (int)f.GetValue(a);
                }
            }
            return 0;
        }

        static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            var key = (type, name, withArg);
            if (_methods.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && found == null; t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToList();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArg ? 1 : 0)) ?? candidates.FirstOrDefault();
            }
            _methods[key] = found;
            return found;
        }

        // Calls the message `name` on target, if it has one; returns whether it had one.
        internal static bool Send(Object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, arg != null);
            if (m == null) return false;
            var args = m.GetParameters().Length == 1 ? new[] { arg } : new object[0];
            try
            {
                var result = m.Invoke(target, args);
                // Any message that returns an IEnumerator runs as a coroutine here, Update
                // included, while Unity rejects Update, LateUpdate and FixedUpdate coroutines with
                // a script error.
                if (result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
            return true;
        }

        static Component[] Sorted
        {
            get
            {
                if (_sorted == null)
                    _sorted = _components.Select((c, i) => new { c, i }).OrderBy(x => OrderOf(x.c.GetType())).ThenBy(x => x.i).Select(x => x.c).ToArray();
                return _sorted;
            }
        }

        static bool Runs(Component c)
        {
            if (c._destroyed || !c._awoken || c._gameObject == null || !c._gameObject.IsLive || !c._gameObject.activeInHierarchy) return false;
            return !(c is Behaviour b) || b.enabled;
        }

        internal static void Broadcast(string message, object arg = null)
        {
            foreach (var c in Sorted) if (Runs(c)) Send(c, message, arg);
        }

        static void RunStarts()
        {
            foreach (var c in Sorted)
                if (!c._started && Runs(c))
                {
                    c._started = true;
                    Send(c, "Start", null);
                }
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Transform)) { _components.Add(c); _sorted = null; }
            var go = c._gameObject;
            if (!go.IsLive || !go.activeInHierarchy) return;
            if (Building > 0) _pendingWake.Add(c);
            else Wake(c);
        }

        static void Wake(Component c)
        {
            if (c._destroyed || !c._gameObject.IsLive || !c._gameObject.activeInHierarchy) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Send(c, "Awake", null);
            }
            if (!c._enabledCalled && !c._destroyed && c._gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled))
            {
                c._enabledCalled = true;
                Send(c, "OnEnable", null);
            }
        }

        static void Sleep(Component c)
        {
            if (c._enabledCalled)
            {
                c._enabledCalled = false;
                Send(c, "OnDisable", null);
            }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform._children.ToArray())
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (!go.IsLive) return;
            foreach (var g in Hierarchy(go).ToArray())
            {
                if (!g._activeSelf && g != go) continue;
                if (!g.activeInHierarchy && active) continue;
                foreach (var c in g._components.ToArray())
                {
                    if (c is Transform) continue;
                    if (active)
                    {
                        if (Building > 0) _pendingWake.Add(c);
                        else Wake(c);
                    }
                    else
                    {
                        Sleep(c);
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b._gameObject == null || !b._gameObject.IsLive || !b._gameObject.activeInHierarchy) return;
            if (b.enabled)
            {
                if (Building > 0) _pendingWake.Add(b);
                else Wake(b);
            }
            else Sleep(b);
        }

        internal static void FlushPendingWake()
        {
            var list = _pendingWake.Distinct().Select((c, i) => new { c, i }).OrderBy(x => OrderOf(x.c.GetType())).ThenBy(x => x.i).Select(x => x.c).ToList();
            _pendingWake.Clear();
            foreach (var c in list) Wake(c);
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            foreach (var g in Hierarchy(go)) g._scene = scene;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go._scene == null) return;
            SetScene(go.transform.root.gameObject, DontDestroyScene);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0) _timedDestroys.Add(new KeyValuePair<Object, float>(obj, time + t));
            else if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var all = Hierarchy(go).ToArray();
                foreach (var g in all)
                    foreach (var c in g._components.ToArray())
                    {
                        Sleep(c);
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                foreach (var g in all)
                    foreach (var c in g._components.ToArray())
                        if (c._awoken && !c._destroyed) Send(c, "OnDestroy", null);
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                foreach (var g in all)
                {
                    g._destroyed = true;
                    foreach (var c in g._components) c._destroyed = true;
                    AllObjects.Remove(g);
                }
                _components.RemoveAll(c => c._destroyed);
                _sorted = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                Sleep(c);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c._awoken) Send(c, "OnDestroy", null);
                c._destroyed = true;
                c._gameObject?._components.Remove(c);
                _components.Remove(c);
                _sorted = null;
            }
            else
            {
                if (obj is ScriptableObject) Send(obj, "OnDestroy", null);
                obj._destroyed = true;
                Assets.Remove(obj);
            }
        }

        static void ProcessDestroys()
        {
            for (int i = _timedDestroys.Count - 1; i >= 0; i--)
                if (_timedDestroys[i].Value <= time)
                {
                    if (!_destroyQueue.Contains(_timedDestroys[i].Key)) _destroyQueue.Add(_timedDestroys[i].Key);
                    _timedDestroys.RemoveAt(i);
                }
            while (_destroyQueue.Count > 0)
            {
                var list = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            foreach (var go in AllObjects.ToArray())
            {
                if (!go.IsLive || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        internal static string PathOf(GameObject go)
        {
            string path = go.name;
            for (var t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            return path;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.waitFor = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                co.waitFrame = frameCount;
                if (y is WaitForSeconds w) co.resumeAt = time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            _coroutines.Remove(co);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.waitFor;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return time >= co.resumeAt;
            if (y is Coroutine other) return other.done;
            if (y is AsyncOperation op) return op.isDone;
            return frameCount > co.waitFrame;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToArray())
                if (!co.done && co.owner && co.owner.gameObject.activeInHierarchy && Ready(co, endOfFrame)) Step(co);
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _coroutines.Where(c => c.owner == owner && c.root == routine).ToArray()) Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(co);
        }

        // ---- scenes ----

        internal static AsyncOperation RequestScene(string nameOrPath)
        {
            if (!SceneBuilders.ContainsKey(nameOrPath)) throw new ArgumentException("Scene '" + nameOrPath + "' couldn't be loaded because it has not been added to the build settings");
            _pendingScene = nameOrPath;
            _pendingSceneOp = new AsyncOperation();
            return _pendingSceneOp;
        }

        internal static void LoadSceneNow(string nameOrPath)
        {
            Action builder;
            if (!SceneBuilders.TryGetValue(nameOrPath, out builder)) throw new ArgumentException("Scene '" + nameOrPath + "' is not registered");
            string path = SceneBuilders.Keys.FirstOrDefault(k => k.EndsWith(".unity") && SceneBuilders[k] == builder) ?? nameOrPath;
            var old = ActiveScene;
            foreach (var go in AllObjects.ToArray())
                if (go._scene == old && !go._destroyed && go.transform.parent == null) DestroyNow(go);
            old.isLoaded = false;
            ActiveScene = new SceneData
            {
                name = System.IO.Path.GetFileNameWithoutExtension(path),
                path = path,
                buildIndex = SceneBuilders.Keys.Where(k => k.EndsWith(".unity")).ToList().IndexOf(path)
            };
            levelLoadTime = time;
            Building++;
            try { builder(); }
            finally { Building--; }
            FlushPendingWake();
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null) throw new ArgumentException("Cannot instantiate " + original.GetType());
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = Shell(srcRoot, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            foreach (var p in pairs) p.Value.OnCloned(p.Key, map);
            root.name = srcRoot.name + "(Clone)";
            var scene = parent != null ? parent.gameObject._scene : NewObjectScene;
            SetScene(root, scene);
            if (parent != null) root.transform.SetParent(parent, worldSpace && placement == null);
            if (placement != null)
            {
                root.transform.position = placement.Item1;
                root.transform.rotation = placement.Item2;
            }
            foreach (var g in Hierarchy(root).ToArray())
                foreach (var c in g._components.ToArray())
                    if (!(c is Transform)) ComponentAdded(c);
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform, null);
            dst._activeSelf = src._activeSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyFrom(src.transform);
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AttachComponent(copy);
                copy.OnAttached();
                if (copy is Behaviour b) b.SetEnabledSilently(((Behaviour)c).enabled);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in src.transform._children)
            {
                var cd = Shell(child.gameObject, map, pairs);
                cd.transform._parent = dst.transform;
                dst.transform._children.Add(cd.transform);
            }
            return dst;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static readonly Type[] _baseTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object) };

        // Copies the serialized fields of src into dst (Unity's rule for the game's types; every field for the engine's own).
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && !_baseTypes.Contains(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!IsEngineType(t) && !f.IsPublic && !f.GetCustomAttributes(true).Any(a => a is SerializeField || a.GetType().Name == "OdinSerializeAttribute")) continue;
                    object value;
                    if (TryCopyValue(f.GetValue(src), map, depth, out value)) f.SetValue(dst, value);
                    else if (IsEngineType(t)) f.SetValue(dst, f.GetValue(src));
                }
            }
        }

        static bool TryCopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            if (v == null) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var mapped)) result = mapped; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is decimal) return true;
            if (depth > 8) return true;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { TryCopyValue(arr.GetValue(i), map, depth + 1, out var e); copy.SetValue(e, i); }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { TryCopyValue(item, map, depth + 1, out var e); list.Add(e); }
                result = list;
                return true;
            }
            if (t.IsValueType)
            {
                if (IsEngineType(t)) return true;
                var boxed = RuntimeHelpers.GetObjectValue(v);
                CopyFields(v, boxed, map, depth + 1);
                result = boxed;
                return true;
            }
            if (IsEngineType(t) || (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System")))
            {
                var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }

        // ---- the player loop ----

        internal static void Frame()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
            RunStarts();
            while (timeScale > 0 && fixedTime + fixedDeltaTime <= time + 1e-6f)
            {
                fixedTime += fixedDeltaTime;
                Broadcast("FixedUpdate");
                FixedStepped?.Invoke();
            }
            RunStarts();
            BeforeUpdate?.Invoke();
            Broadcast("Update");
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            AfterLateUpdate?.Invoke();
            GUIPass?.Invoke();
            ResumeCoroutines(true);
            EndOfFrame?.Invoke();
            ProcessDestroys();
            if (_pendingScene != null)
            {
                var scene = _pendingScene;
                var op = _pendingSceneOp;
                _pendingScene = null;
                LoadSceneNow(scene);
                op.Complete();
            }
        }
    }
}
