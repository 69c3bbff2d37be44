// Stands in for Unity's core object model and player loop (UnityEngine.Object, GameObject, Component, MonoBehaviour,
// Transform, ScriptableObject, coroutines, Time, Input, Debug, Application, SceneManager). EngineLoop (not Unity API)
// drives frames for the console start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [field: NonSerialized] public virtual string name { get; set; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        // Takes effect at the end of the frame (or once t seconds of game time have passed).
        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) EngineLoop.pendingDestroy.Add((obj, Time.time + t)); }
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, position, rotation);

        // Keeps the object's root across SceneManager.LoadScene.
        public static void DontDestroyOnLoad(Object target)
        {
            var t = (target as GameObject ?? (target as Component)?.gameObject)?.transform;
            while (t?.parent is not null) t = t.parent;
            if (t is not null) t.gameObject.keepOnLoad = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var live = EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy);
            return (typeof(T) == typeof(GameObject) ? live.Cast<Object>() : live.SelectMany(g => g.components)).OfType<T>().ToArray();
        }

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is not GameObject && original is not Component)
            {
                var copy = (Object)Serial.New(original.GetType());
                map[original] = copy;
                Serial.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var go = CloneTree(src, map);
            go.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) Serial.CopyFields(pair.Key, pair.Value, map);
            var t = go.transform;
            t.Reparent(parent ? parent : null);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (worldStays) t.position = src.transform.position;
            go.asset = false;
            EngineLoop.Sync(go);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true, (Transform)Serial.New(src.transform.GetType())) { activeSelfRaw = src.activeSelf, tag = src.tag };
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (c is not Transform) { var d = (Component)Serial.New(c.GetType()); go.Attach(d); map[c] = d; }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.Reparent(go.transform);
                cg.asset = false;
            }
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool asset, activeSelfRaw = true, keepOnLoad;   // asset: a loaded prefab (or a copy being built), never alive

        public GameObject(string name = "New Game Object") : this(name, false, null) { }
        internal GameObject(string name, bool asset, Transform t)
        {
            this.name = name;
            this.asset = asset;
            Attach(t ?? new Transform());
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => activeSelfRaw;
        internal bool ActiveChain => activeSelfRaw && (transform.parent is null ? true : transform.parent.gameObject.ActiveChain);
        public bool activeInHierarchy => activeSelfRaw && (transform.parent is null ? !asset : transform.parent.gameObject.activeInHierarchy);
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            activeSelfRaw = value;
            EngineLoop.Sync(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                var old = transform;
                transform = t;
                if (old is null) { components.Insert(0, t); return; }
                components[components.IndexOf(old)] = t;
                t.Reparent(old.parent);
                foreach (var ch in old.children.ToArray()) ch.Reparent(t);
                (t.localPosition, t.localRotation, t.localScale) = (old.localPosition, old.localRotation, old.localScale);
                old.destroyed = true;
                return;
            }
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // Only the first type named by each RequireComponent is added here; Unity's
            // RequireComponent can name up to three types and adds every one that is missing.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) is null) AddComponent(r.m_Type0);
            var c = (Component)Serial.New(type);
            Serial.InitDefaults(c);
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.SyncOne(mb);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.ActiveChain) return;
                list.AddRange(g.components.OfType<T>());
                foreach (var ch in g.transform.children) Walk(ch.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        internal Component FindInParents(Type type)
        {
            for (var t = transform; t is not null; t = t.parent)
                if (t.gameObject.GetComponent(type) is { } c) return c;
            return null;
        }
        public T GetComponentInParent<T>()
        {
            var list = new List<T>();
            GetComponentsInParent(false, list);
            return list.FirstOrDefault();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = transform; t is not null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveChain) results.AddRange(t.gameObject.components.OfType<T>());
        }
    }

    public class Component : Object
    {
        [field: NonSerialized] public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb && gameObject is not null) EngineLoop.SyncOne(mb); }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineLoop.coroutines.Add(c);
            c.Advance();
            return c;
        }
    }

    public class Transform : Component
    {
        [NonSerialized] Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        // Plain values: world position adds up the parents' positions; rotation is the object's own.
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 right => rotation * Vector3.right;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n) => n.Split('/').Aggregate(this, (t, part) => t?.children.FirstOrDefault(c => c.name == part));
        public void SetAsLastSibling() { if (_parent is null) return; _parent.children.Remove(this); _parent.children.Add(this); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool was = gameObject.activeInHierarchy;
            Reparent(p ? p : null);
            if (worldPositionStays) position = world;
            if (was != gameObject.activeInHierarchy) EngineLoop.Sync(gameObject);
        }
        internal void Reparent(Transform p)
        {
            if (ReferenceEquals(p, _parent)) return;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        // Pivot in the centre, anchors together: the rect is sizeDelta around the origin.
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// The corners are the centred rect shifted by the summed world position, with no rotation
        /// or scale applied. Unity transforms the rect by the full local-to-world matrix, so
        /// corners differ once any rotation or non-unit scale is in the hierarchy.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position;
            corners[0] = p + new Vector3(r.xMin, r.yMin);
            corners[1] = p + new Vector3(r.xMin, r.yMax);
            corners[2] = p + new Vector3(r.xMax, r.yMax);
            corners[3] = p + new Vector3(r.xMax, r.yMin);
        }
    }

    public class ScriptableObject : Object { }

    // Subclasses (e.g. DOTween's WaitForCompletion) hold a coroutine while KeepWaiting is true.
    public class YieldInstruction { public virtual bool KeepWaiting => false; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame = -1;
        public override bool KeepWaiting => !done;

        internal bool Ready => wait switch
        {
            WaitForSeconds => Time.time >= resumeAt,
            YieldInstruction y => !y.KeepWaiting,
            _ => steppedFrame != Time.frameCount,
        };

        internal void Advance()
        {
            steppedFrame = Time.frameCount;
            while (!done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogError(ex); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                wait = e.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        internal Vector2 center => (Vector2)transform.position + offset;
        internal virtual bool Overlaps(Vector2 p, float r) => (center - p).magnitude <= r;
        internal bool Overlaps(Collider2D other) => Overlaps(other.center, (other as CircleCollider2D)?.radius ?? 0f);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The radius is used as given, whatever the transform's scale. Unity scales a
        /// CircleCollider2D's radius by the object's world scale, so scaled objects overlap
        /// differently here.
        /// </summary>
        internal override bool Overlaps(Vector2 p, float r) => (center - p).magnitude <= r + radius;
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Live().Where(c => c.Overlaps(point, radius)).ToArray();
        internal static Collider2D[] Live() =>
            EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled).ToArray();
    }

    // No sound in the console.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static double clock, unscaledClock;
    }

    public static class Debug
    {
        public static event Action<string> Logged;
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        static void Write(string prefix, object message) { var s = prefix + message; Console.WriteLine(s); Logged?.Invoke(s); }
    }

    public static class Application
    {
        static string _persistentDataPath;
        /// <summary>
        /// This path can be set, defaults to a "saves" folder under the current working directory,
        /// and is created on every read. Unity's persistentDataPath is read-only and points to a
        /// per-platform application folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { _persistentDataPath ??= Path.Combine(Directory.GetCurrentDirectory(), "saves"); Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
            set => _persistentDataPath = value;
        }
        /// <summary>
        /// Always true here. Unity returns false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Settable and fixed at "1.0.0" by default. Unity's Application.version is read-only and
        /// comes from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
    }

    public enum FindObjectsSortMode { None }

    public enum KeyCode { Escape = 27 }

    // Stand-in input: PressKey is "down" for the next frame; no mouse button is pressed here.
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButton(int button) => false;

        public static void PressKey(KeyCode key) => keysDown.Add(key);
        internal static void EndFrame() => keysDown.Clear();
        internal static void Reset() { EndFrame(); mousePosition = default; }
    }

    // Not Unity API: the frame loop that Unity's player would run.
    public static class EngineLoop
    {
        public static float FrameTime = 1f / 30f;
        public static event Action Frame;

        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<(Object obj, float at)> pendingDestroy = new();
        internal static string pendingScene;

        enum Magic { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnMouseDown, OnTriggerEnter2D }
        static readonly Dictionary<Type, MethodInfo[]> magic = new();

        static void Call(MonoBehaviour b, Magic m, params object[] args)
        {
            if (!magic.TryGetValue(b.GetType(), out var ms))
            {
                ms = Enum.GetNames(typeof(Magic)).Select(n =>
                {
                    for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        var mi = t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, n == nameof(Magic.OnTriggerEnter2D) ? new[] { typeof(Collider2D) } : Type.EmptyTypes, null);
                        if (mi != null) return mi;
                    }
                    return null;
                }).ToArray();
                magic[b.GetType()] = ms;
            }
            var method = ms[(int)m];
            if (method == null) return;
            try { method.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        // Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object's activity.
        internal static void SyncOne(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken && b.gameObject.activeInHierarchy) { b.awoken = true; Call(b, Magic.Awake); }
            bool active = b.gameObject.activeInHierarchy;
            bool want = active && b.enabled && !b.destroyed && b.awoken;
            if (want && !b.onEnabled) { b.onEnabled = true; Call(b, Magic.OnEnable); }
            else if (!want && b.onEnabled) { b.onEnabled = false; Call(b, Magic.OnDisable); }
            if (!active) StopCoroutines(b);
        }

        internal static void Sync(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) SyncOne(mb);
            foreach (var ch in go.transform.children.ToArray()) Sync(ch.gameObject);
        }

        static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines) if (c.owner == b) c.done = true;
        }

        static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.ToArray().SelectMany(c => Tree(c.gameObject)));

        internal static void DestroyNow(Object o)
        {
            // A Transform is skipped silently here. Unity refuses to destroy a Transform component
            // and logs an error instead.
            if (o is null || o.destroyed || o is Transform) return;
            if (o is GameObject go)
            {
                var all = Tree(go).ToArray();
                var mbs = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
                foreach (var b in mbs) if (b.onEnabled) { b.onEnabled = false; Call(b, Magic.OnDisable); }
                foreach (var b in mbs) if (b.awoken && !b.destroyed) Call(b, Magic.OnDestroy);
                go.transform.Reparent(null);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour b) StopCoroutines(b); }
                }
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour b)
                {
                    if (b.onEnabled) { b.onEnabled = false; Call(b, Magic.OnDisable); }
                    if (b.awoken) Call(b, Magic.OnDestroy);
                    StopCoroutines(b);
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
            }
            else o.destroyed = true;
        }

        public static void Step()
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time = (float)(Time.clock += Time.deltaTime);
            Time.unscaledTime = (float)(Time.unscaledClock += FrameTime);
            Time.frameCount++;

            var list = behaviours.ToArray();
            foreach (var b in list)
                if (!b.destroyed && !b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, Magic.Start); }
            Contacts();
            foreach (var b in list)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, Magic.Update);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.Ready) c.Advance();
            Frame?.Invoke();
            foreach (var b in list)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, Magic.LateUpdate);

            foreach (var p in pendingDestroy.ToArray())
                if (p.at <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
            if (pendingScene != null)
            {
                var scene = pendingScene;
                pendingScene = null;
                foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parent is null && !g.asset && !g.keepOnLoad) DestroyNow(g);
                SceneManagement.SceneManager.Build(scene);
            }
            coroutines.RemoveAll(c => c.done);
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
            Input.EndFrame();
        }

        // Unity's physics step: when two enabled 2D colliders of different objects, one of them a trigger, begin to
        // overlap, both objects' behaviours get OnTriggerEnter2D with the other's collider.
        static HashSet<(Collider2D, Collider2D)> touching = new();
        /// <summary>
        /// Contacts need no Rigidbody2D, and only the entering message is sent. Unity sends trigger
        /// messages only when one of the two objects has a Rigidbody2D, and it also sends
        /// OnTriggerStay2D and OnTriggerExit2D, which never happen here.
        /// </summary>
        static void Contacts()
        {
            var all = Physics2D.Live();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && all[i].Overlaps(all[j]) && now.Add((all[i], all[j])) && !touching.Contains((all[i], all[j])))
                        foreach (var (self, other) in new[] { (all[i], all[j]), (all[j], all[i]) })
                            foreach (var b in self.gameObject.components.OfType<MonoBehaviour>().ToArray()) Call(b, Magic.OnTriggerEnter2D, other);
            touching = now;
        }

        public static void RunFor(float seconds)
        {
            // Game time stands still at timeScale 0: then real (unscaled) time is counted.
            double end = Time.clock + seconds - 1e-5, uend = Time.unscaledClock + seconds - 1e-5;
            while (Time.timeScale > 0 ? Time.clock < end : Time.unscaledClock < uend) Step();
        }

        // A click on the object's collider: Unity sends OnMouseDown to its behaviours.
        public static void Click(GameObject go)
        {
            if (go.activeInHierarchy) foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) Call(b, Magic.OnMouseDown);
        }

        public static void Quit()
        {
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.awoken) Call(b, Magic.OnApplicationQuit);
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parent is null) DestroyNow(g);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingScene = null;
            touching.Clear();
            AssetFiles.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Time.clock = Time.unscaledClock = 0;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Input.Reset();
            Frame = null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new();
        // Not Unity API: the start registers how each scene is built.
        public static void Register(string name, Action build) => builders[name] = build;
        // At the end of the frame the current scene's objects are destroyed and the named scene is built.
        public static void LoadScene(string name) => EngineLoop.pendingScene = name;
        /// <summary>
        /// A name that was never registered makes the dictionary throw KeyNotFoundException during
        /// the end-of-frame step. Unity logs an error for a scene that is not in the build instead
        /// of throwing.
        /// </summary>
        internal static void Build(string name) => builders[name]();
    }
}
