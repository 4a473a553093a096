// Stand-in for the Unity engine: the player loop that the host drives. Life cycle found by reflection
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Invoke, coroutines, Destroy at
// the end of the frame, scene loading, and Instantiate that clones as Unity serialises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Length of one frame in seconds of unscaled time.</summary>
        public static float frameLength = 0.05f;
        /// <summary>While true, new GameObjects are assets (prefabs): no scene, no life cycle.</summary>
        public static bool creatingAssets;
        public static bool quitRequested;

        internal static bool building;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static int pendingScene = -1;

        public static void RegisterScene(int buildIndex, Action build) => sceneBuilders[buildIndex] = build;

        public static void RegisterAsset(string path, Object asset) => assets[path] = asset;

        /// <summary>Loads a scene at once (the player's start), without waiting for a frame.</summary>
        public static void LoadSceneNow(int buildIndex)
        {
            pendingScene = buildIndex;
            ProcessSceneLoad();
        }

        /// <summary>Destroys every object, DontDestroyOnLoad ones too, and resets time.</summary>
        public static void Reset()
        {
            foreach (var go in roots.ToArray()) DestroyNow(go);
            roots.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingScene = -1;
            quitRequested = false;
            Time.Reset();
        }

        internal static void LoadScene(int buildIndex) => pendingScene = buildIndex;

        public static IEnumerable<GameObject> AllActive()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.activeInHierarchy).Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--)
                {
                    var child = go.transform.children[i].gameObject;
                    if (child.active) stack.Push(child);
                }
            }
        }

        /// <summary>Runs one frame: Start, Update, Invoke and coroutines, LateUpdate, end of frame, Destroy, scene load.</summary>
        public static void Frame()
        {
            // Time moves by the fixed frameLength each frame, 0.05 seconds unless the host sets
            // another value, unlike Unity, where the step follows the real time that has passed.
            Time.Advance(frameLength);
            Input.NextFrame();

            var behaviours = LiveBehaviours();
            foreach (var b in behaviours)
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    var result = Call(b, c => c.start);
                    if (result is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
                }
            }
            foreach (var b in behaviours)
            {
                if (b.started && Live(b)) Call(b, c => c.update);
            }
            RunInvokes();
            StepCoroutines(false);
            foreach (var b in LiveBehaviours())
            {
                if (b.started && Live(b)) Call(b, c => c.lateUpdate);
            }
            StepCoroutines(true);
            ProcessDestroy();
            ProcessSceneLoad();
        }

        static bool Live(Behaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in AllActive())
            {
                foreach (var c in go.components)
                {
                    if (c is Behaviour b && b.awoken && b.enabled && !b.destroyed) list.Add(b);
                }
            }
            return list;
        }

        static void ProcessDestroy()
        {
            while (toDestroy.Count > 0)
            {
                var batch = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b.enableCalled) { b.enableCalled = false; Call(b, x => x.onDisable); }
                if (c.awoken) Call(c, x => x.onDestroy);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken && !c.destroyed) Call(c, x => x.onDestroy);
                c.destroyed = true;
                Forget(c);
            }
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        static void Forget(Component c)
        {
            coroutines.RemoveAll(r => r.owner == c);
            invokes.RemoveAll(i => i.owner == c);
        }

        static void ProcessSceneLoad()
        {
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            foreach (var go in roots.ToArray())
            {
                if (!go.dontDestroyOnLoad) DestroyNow(go);
            }
            var before = new HashSet<GameObject>(roots);
            building = true;
            try { sceneBuilders[index](); }
            finally { building = false; }
            foreach (var go in roots.ToArray())
            {
                if (!before.Contains(go) && go.activeInHierarchy) Activate(go);
            }
            SceneManagement.SceneManager.RaiseSceneLoaded();
        }

        // ---- life cycle ----

        internal sealed class Callbacks
        {
            /// <summary>
            /// Only these seven messages are looked up, so in this stub FixedUpdate, OnGUI,
            /// OnApplicationQuit and physics messages such as OnCollisionEnter never run, unlike
            /// Unity, which sends them.
            /// </summary>
            public MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy;
        }

        static readonly Dictionary<Type, Callbacks> callbackCache = new Dictionary<Type, Callbacks>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static Callbacks CallbacksOf(Component c)
        {
            if (c.callbacks != null) return c.callbacks;
            var type = c.GetType();
            if (!callbackCache.TryGetValue(type, out var cb))
            {
                cb = new Callbacks
                {
                    awake = FindMethod(type, "Awake"),
                    onEnable = FindMethod(type, "OnEnable"),
                    start = FindMethod(type, "Start"),
                    update = FindMethod(type, "Update"),
                    lateUpdate = FindMethod(type, "LateUpdate"),
                    onDisable = FindMethod(type, "OnDisable"),
                    onDestroy = FindMethod(type, "OnDestroy"),
                };
                callbackCache[type] = cb;
            }
            return c.callbacks = cb;
        }

        internal static object Call(Component c, Func<Callbacks, MethodInfo> pick)
        {
            var m = pick(CallbacksOf(c));
            if (m == null) return null;
            try
            {
                return m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Awaken(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, x => x.awake);
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Call(b, x => x.onEnable);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Awaken(c);
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enableCalled)
                {
                    b.enableCalled = false;
                    coroutines.RemoveAll(r => r.owner == b);
                    Call(b, x => x.onDisable);
                }
            }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        // ---- Invoke ----

        internal sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public float time, rate;
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float rate)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = FindMethod(owner.GetType(), methodName), time = Time.time + delay, rate = rate });
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                while (!inv.owner.destroyed && inv.time <= Time.time && invokes.Contains(inv))
                {
                    if (inv.rate > 0) inv.time += inv.rate;
                    else invokes.Remove(inv);
                    try { inv.method.Invoke(inv.owner, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    if (inv.rate <= 0) break;
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                bool ready;
                switch (co.waitingOn)
                {
                    case null: ready = !endOfFrame && co.startFrame < Time.frameCount; break;
                    case WaitForEndOfFrame _: ready = endOfFrame; break;
                    case WaitForSeconds w: ready = !endOfFrame && Time.time >= co.resumeTime; break;
                    case Coroutine other: ready = other.done; break;
                    // Any other yielded value, such as a number or an AsyncOperation, resumes on
                    // the next pass after Update, which may fall in the same frame it was yielded.
                    // In Unity such a value waits at least until the next frame, and an
                    // AsyncOperation waits until its work is done.
                    default: ready = !endOfFrame; break;
                }
                if (ready) Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                co.startFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        // ---- Instantiate ----

        internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate: not a GameObject or Component: " + original);
            var map = new Dictionary<Object, Object>();
            bool wasCreatingAssets = creatingAssets, wasBuilding = building;
            creatingAssets = false;
            building = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                }
                clone.name = source.name + "(Clone)";
                clone.transform.SetParent(parent, false);
                if (placed)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                }
            }
            finally
            {
                creatingAssets = wasCreatingAssets;
                building = wasBuilding;
            }
            if (!building && clone.activeInHierarchy) Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = source.tag;
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                if (TryCopy(f.FieldType, f.GetValue(from), map, 0, out var value)) f.SetValue(to, value);
            }
        }

        static bool TryCopy(Type type, object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value is Object o && map.TryGetValue(o, out var mapped)) result = mapped;
                return true;
            }
            if (type.IsValueType) return type.Assembly == typeof(Object).Assembly;
            if (depth > 10 || typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                // A null array or List field stays null in the clone here, while Unity's
                // serializer gives the clone an empty collection.
                if (value == null) { result = null; return true; }
                var src = (Array)value;
                var elem = type.GetElementType();
                var arr = Array.CreateInstance(elem, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    if (!TryCopy(elem, src.GetValue(i), map, depth + 1, out var v)) return false;
                    arr.SetValue(v, i);
                }
                result = arr;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (value == null) { result = null; return true; }
                var elem = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    if (!TryCopy(elem, item, map, depth + 1, out var v)) return false;
                    list.Add(v);
                }
                result = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(ICollection).IsAssignableFrom(type) && !type.IsAbstract)
            {
                // A null field of a [Serializable] class stays null in the clone in this stub,
                // unlike Unity, whose serializer fills it with a new default instance.
                if (value == null) { result = null; return true; }
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                result = copy;
                return true;
            }
            return false;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int startFrame;
        internal float resumeTime;
        internal bool done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// AsyncOperation here has an empty body, with none of the isDone, progress,
    /// allowSceneActivation or completed members that Unity's class provides.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }
}
