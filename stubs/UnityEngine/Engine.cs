// Stand-in for the Unity engine's player loop, scene loading, resources, input, time, screen,
// debug log and application paths. The host program drives it: it registers scene builders and
// prefabs, starts a scene and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static bool BuildingAsset;

        static readonly List<Object> _DestroyQueue = new List<Object>();
        static readonly List<Coroutine> _Coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> _Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> _PrefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> _Prefabs = new Dictionary<string, GameObject>();
        static List<Component> _PendingAwake;
        static string _NextScene;

        /// <summary>Every line that Debug printed, for the host and the tests.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>The scene's objects, kept ones too, in creation order.</summary>
        public static IReadOnlyList<GameObject> SceneObjects => Objects;

        public static string SceneName { get; private set; }

        public static void RegisterScene(string name, Action builder) => _Scenes[name] = builder;

        public static void RegisterPrefab(string path, Func<GameObject> builder) => _PrefabBuilders[path] = builder;

        /// <summary>Destroys every object, kept ones too, and forgets the frame's state.</summary>
        public static void Clear()
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            Objects.Clear();
            _DestroyQueue.Clear();
            _Coroutines.Clear();
            _NextScene = null;
            Log.Clear();
            Input.Clear();
        }

        /// <summary>Loads a scene at once, as the player does with the first one.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null && !g._Keep).ToList()) DestroyNow(go);
            SceneName = name;
            if (!_Scenes.TryGetValue(name, out var builder))
            {
                Debug.Log("Scene '" + name + "' loaded (no builder registered)");
                return;
            }
            Debug.Log("Scene '" + name + "' loaded");
            _PendingAwake = new List<Component>();
            try
            {
                builder();
            }
            finally
            {
                var pending = _PendingAwake;
                _PendingAwake = null;
                foreach (var c in pending)
                {
                    if (c.gameObject.activeInHierarchy) Wake(c);
                }
            }
        }

        internal static void RequestScene(string name) => _NextScene = name;

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, OnGUI, then the end of the frame.</summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            var live = Behaviours();
            foreach (var b in live)
            {
                if (IsLive(b) && !b._Started)
                {
                    b._Started = true;
                    Call(b, "Start");
                }
            }
            foreach (var b in live)
            {
                if (IsLive(b) && b._Started) Call(b, "Update");
            }
            foreach (var co in _Coroutines.ToList())
            {
                if (co.Owner._Destroyed) _Coroutines.Remove(co);
                else if (co.Owner.gameObject.activeInHierarchy) Step(co);
            }
            foreach (var b in live)
            {
                if (IsLive(b) && b._Started) Call(b, "LateUpdate");
            }
            foreach (var b in live)
            {
                if (IsLive(b) && b._Started) Call(b, "OnGUI");
            }
            Input.Clear();
            while (_DestroyQueue.Count > 0)
            {
                var obj = _DestroyQueue[0];
                _DestroyQueue.RemoveAt(0);
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c && !c._Destroyed) DestroyComponent(c);
            }
            if (_NextScene != null)
            {
                var name = _NextScene;
                _NextScene = null;
                LoadScene(name);
            }
        }

        static List<MonoBehaviour> Behaviours() => Objects.ToList().SelectMany(g => g._Components.OfType<MonoBehaviour>()).ToList();

        static bool IsLive(MonoBehaviour b) => !b._Destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            if (!more) _Coroutines.Remove(co);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { Routine = routine, Owner = owner };
            _Coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>A new component gets Awake at once, or after the scene's builder returns.</summary>
        internal static void Added(Component c)
        {
            if (c.gameObject._Asset) return;
            if (_PendingAwake != null) _PendingAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Wake(c);
        }

        /// <summary>Awake for the components below go that are active and not awake yet.</summary>
        internal static void Awaken(GameObject go)
        {
            if (_PendingAwake != null || go._Asset || !go.activeInHierarchy) return;
            foreach (var c in go._Components.ToList()) Wake(c);
            foreach (Transform child in go.transform)
            {
                if (child.gameObject._Active) Awaken(child.gameObject);
            }
        }

        static void Wake(Component c)
        {
            if (c is MonoBehaviour b && !b._Awoken && !b._Destroyed)
            {
                b._Awoken = true;
                Call(b, "Awake");
            }
        }

        /// <summary>Copies a hierarchy with its components; references inside it point at the copies.</summary>
        internal static GameObject Copy(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, null, map);
            foreach (var c in map.Values.OfType<Component>())
            {
                foreach (var f in AllFields(c.GetType()))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var m)) f.SetValue(c, m);
                    else if (v is GameObject[] arr) f.SetValue(c, arr.Select(a => a != null && map.TryGetValue(a, out var ma) ? (GameObject)ma : a).ToArray());
                    else if (v is Events.UnityEventBase ev) f.SetValue(c, ev.Copy());
                }
            }
            return copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(parent == null ? src.name + "(Clone)" : src.name) { _Active = src._Active, layer = src.layer };
            map[src] = go;
            go._Components.Clear();
            foreach (var c in src._Components)
            {
                var cc = CopyComponent(c);
                cc.OnCopied();
                go.Attach(cc);
                map[c] = cc;
                if (c is Transform t)
                {
                    var tt = (Transform)cc;
                    tt._Children = new List<Transform>();
                    tt._Parent = null;
                    go.transform = tt;
                }
            }
            go.transform.SetParent(parent, false);
            foreach (Transform child in src.transform) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>
        /// As in the engine, a script's copy gets only its serialized fields (the public ones, lists and
        /// serializable classes copied); its other fields start from their initializers.
        /// </summary>
        static Component CopyComponent(Component c)
        {
            var type = c.GetType();
            if (type.Assembly == typeof(Object).Assembly) return (Component)c.CloneShallow();
            var copy = (Component)Activator.CreateInstance(type, true);
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) f.SetValue(copy, f.GetValue(c));
            }
            CopySerialized(c, copy);
            return copy;
        }

        static void CopySerialized(object from, object to)
        {
            // Only public fields count here. Unity also copies private fields marked
            // SerializeField, which this copy leaves at their initializers.
            foreach (var f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!f.IsNotSerialized && !f.IsInitOnly && Serialized(f.GetValue(from), out var v)) f.SetValue(to, v);
            }
        }

        static bool Serialized(object value, out object copy)
        {
            copy = value;
            var type = value?.GetType();
            if (value == null || value is string || value is Object || value is Events.UnityEventBase || type.IsValueType) return true;
            if (value is Array array)
            {
                var a = (Array)array.Clone();
                for (var i = 0; i < a.Length; i++) a.SetValue(Serialized(a.GetValue(i), out var e) ? e : null, i);
                copy = a;
                return true;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in list) l.Add(Serialized(item, out var e) ? e : null);
                copy = l;
                return true;
            }
            if (!type.IsSerializable || value is Delegate || type.Namespace?.StartsWith("System") == true) return false;
            copy = Activator.CreateInstance(type, true);
            CopySerialized(value, copy);
            return true;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly || f.FieldType.IsSubclassOf(typeof(Events.UnityEventBase))) yield return f;
                }
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (!_DestroyQueue.Contains(obj)) _DestroyQueue.Add(obj);
        }

        static void DestroyNow(GameObject go)
        {
            if (go._Destroyed) return;
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            foreach (var c in go._Components.ToList()) DestroyComponent(c);
            go._Destroyed = true;
            go.transform._Parent?._Children.Remove(go.transform);
            Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            var awake = c is MonoBehaviour b && b._Awoken;
            c._Destroyed = true;
            if (!(c is Transform)) c.gameObject._Components.Remove(c);
            _Coroutines.RemoveAll(co => co.Owner == (object)c);
            if (awake) Call(c, "OnDestroy");
        }

        /// <summary>An active object by name, or by a path "a/b/c" from a root object.</summary>
        internal static GameObject Find(string path)
        {
            if (!path.Contains("/"))
            {
                return Objects.FirstOrDefault(g => g.name == path && g.activeInHierarchy);
            }
            var parts = path.Split(new[] { '/' }, 2);
            foreach (var root in Objects.Where(g => g.transform.parent == null && g.name == parts[0]).ToList())
            {
                var t = root.transform.FindChild(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        static readonly Dictionary<(Type, string), MethodInfo> _Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a script's message method; an exception is printed and the frame goes on.</summary>
        internal static bool Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!_Methods.TryGetValue(key, out var m))
            {
                // A script's private message methods count in its base classes too.
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _Methods[key] = m;
            }
            if (m == null) return false;
            try
            {
                var result = m.Invoke(c, null);
                if (result is IEnumerator routine && c is MonoBehaviour b) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            return true;
        }

        internal static void Report(Exception e) => Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        internal static Object LoadResource(string path, Type type)
        {
            if (_PrefabBuilders.TryGetValue(path, out var builder))
            {
                if (!_Prefabs.TryGetValue(path, out var prefab))
                {
                    BuildingAsset = true;
                    try
                    {
                        prefab = builder();
                    }
                    finally
                    {
                        BuildingAsset = false;
                    }
                    _Prefabs[path] = prefab;
                }
                return prefab;
            }
            // Art that is not here: a blank placeholder of the asked kind.
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1) { name = path };
            if (type == typeof(Material)) return new Material { name = path };
            if (type == typeof(AudioClip)) return new AudioClip { name = path };
            // Unity returns null for every missing path, but this stub does so only for kinds
            // other than texture, material and audio clip.
            return null;
        }
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.LoadResource(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Engine.LoadResource(path, typeof(T)) as T;
    }

    /// <summary>
    /// Unity measures each frame's deltaTime, but here every Frame call advances a fixed 1/60 s.
    /// </summary>
    public static class Time
    {
        public static float maximumDeltaTime = 0.3333333f;

        /// <summary>A fixed 1/60 s, never above maximumDeltaTime.</summary>
        public static float deltaTime => Math.Min(1f / 60f, maximumDeltaTime);

        /// <summary>The time at this frame's start: the sum of the frames' deltaTime.</summary>
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values here, unlike Unity, which reports the real display size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Input
    {
        static bool _Down, _Up;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only button 0 is ever reported here, while Unity also reports other mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && _Down;

        public static bool GetMouseButtonUp(int button) => button == 0 && _Up;

        /// <summary>The host's touch for the next frame.</summary>
        public static void SetTouch(Vector3 position, bool down, bool up)
        {
            mousePosition = position;
            _Down = down;
            _Up = up;
        }

        internal static void Clear() => _Down = _Up = false;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            var line = message?.ToString();
            Engine.Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>
        /// Unlike Unity, errors go to the same log as plain lines, marked only by the Error:
        /// prefix.
        /// </summary>
        public static void LogError(object message) => Log("Error: " + message);
    }

    public static class Application
    {
        /// <summary>PERSISTENT_DATA_PATH, else ./persistent.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                path = string.IsNullOrEmpty(path) ? Path.GetFullPath("persistent") : path;
                // Unlike Unity, the folder comes from an environment variable or the working
                // directory and is created on each read.
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame: every object not kept goes, and the scene's builder runs.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
