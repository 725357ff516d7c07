// Stand-in for Unity's player loop: the frame driver the example and the tests call (virtual time, 1/30 s a frame),
// the message calls found by name, coroutines, deferred destroys, the SynchronizationContext of the loop, the scene
// registry and the blank scene content (CreateSceneObject/CreatePrefab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static Action<string> Output = Console.WriteLine;
        public static SynchronizationContext Context { get; } = new LoopContext();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Action> ops = new List<Action>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Func<bool>> callbacks = new List<Func<bool>>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> timed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        internal static int frame;
        static SceneData building;
        static List<GameObject> pendingActivation;

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => EngineHost.Post(() => d(state));
            /// <summary>
            /// Send runs the callback at once on whatever thread calls it. Unity's context, when
            /// called from another thread, queues the work for the main thread and waits for it
            /// instead.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- the frame loop ----

        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            frame++;
            Input.BeginFrame();
            try
            {
                Action[] due = ops.ToArray();
                ops.Clear();
                foreach (Action op in due) op();
                RunStarts();
                Func<bool>[] run = callbacks.ToArray();
                callbacks.Clear();
                callbacks.InsertRange(0, run.Where(cb => Guard(cb)).ToArray());
                // Each frame sends only Update and LateUpdate to behaviours. Unity also sends
                // FixedUpdate and the physics, animation and rendering callbacks, and this loop
                // sends none of them.
                Each("Update");
                RunCoroutines(false);
                Each("LateUpdate");
                for (Action work; (work = TakePosted()) != null;) Guard(() => { work(); return true; });
                RunCoroutines(true);
                RunDestroys();
            }
            finally
            {
                Input.EndFrame();
                Time.Advance();
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
            }
            return condition();
        }

        public static void AddFrameCallback(Func<bool> callback) => callbacks.Add(callback);

        public static void Post(Action work)
        {
            lock (posted) posted.Enqueue(work);
        }

        static Action TakePosted()
        {
            lock (posted) return posted.Count > 0 ? posted.Dequeue() : null;
        }

        static bool Guard(Func<bool> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.LogException(e); return false; }
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                Behaviour[] list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in list)
                    if (!b.startCalled && b.enableCalled && !b.wasDestroyed) { b.startCalled = true; Send(b, "Start"); }
            }
        }

        static void Each(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.startCalled && b.enableCalled && !b.wasDestroyed) Send(b, message);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.wasDestroyed || !c.owner.gameObject.activeInHierarchy) { c.Finish(); continue; }
                if ((c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame && (c.steppedFrame == frame || !Ready(c))) continue;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs a coroutine until it waits: a yielded enumerator (also a CustomYieldInstruction) is run nested to its end.
        internal static void Step(Coroutine c)
        {
            c.steppedFrame = frame;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.Finish(); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count > 0) continue;
                    c.done = true;
                    foreach (Coroutine waiting in coroutines.Where(x => x.wait == c && !x.done).ToArray()) Step(waiting);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static void RunDestroys()
        {
            foreach (var entry in timed.ToArray())
                if (Time.time >= entry.at) { timed.Remove(entry); toDestroy.Add(entry.obj); }
            while (toDestroy.Count > 0)
            {
                Object[] list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            objects.RemoveAll(o => o.wasDestroyed);
            behaviours.RemoveAll(b => b.wasDestroyed);
        }

        // ---- messages and lifecycle ----

        static int OrderOf(Type t)
        {
            if (!orders.TryGetValue(t, out int order))
                orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        internal static void Register(Behaviour b)
        {
            int order = OrderOf(b.GetType()), i = behaviours.Count;
            while (i > 0 && OrderOf(behaviours[i - 1].GetType()) > order) i--;
            behaviours.Insert(i, b);
        }

        static MethodInfo Find(Type type, string name, Type[] signature)
        {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, signature, null);
            return messages[(type, name)] = m;
        }

        static void Send(Behaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message, args.Length == 0 ? Type.EmptyTypes : new[] { typeof(bool) });
            if (m != null) Invoke(b, m, args.Length == 0 ? null : args);
        }

        static void Invoke(Behaviour b, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine && b is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // SendMessage: the method of that name taking no argument or one.
        internal static bool Call(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = null;
            for (Type t = b.GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length == (value == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
            if (m == null) return false;
            Invoke(b, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        internal static void Wake(Behaviour b)
        {
            if (b.wasDestroyed || b.attachedTo == null || !b.attachedTo.activeInHierarchy) return;
            if (!b.wasAwoken)
            {
                b.wasAwoken = true;
                Send(b, "Awake");
                if (b.wasDestroyed || !b.attachedTo.activeInHierarchy) return;
            }
            if (b.behaviourEnabled && !b.enableCalled)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
                if (!b.startCalled) pendingStart.Add(b);
            }
        }

        internal static void Sleep(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Send(b, "OnDisable");
        }

        static List<Behaviour> Collect(GameObject go, List<Behaviour> into, bool activeOnly)
        {
            if (activeOnly && !go.activeInHierarchy) return into;
            into.AddRange(go.components.OfType<Behaviour>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, into, activeOnly);
            return into;
        }

        // Awake/OnEnable for every behaviour now active under these objects, in execution order.
        internal static void Activate(IEnumerable<GameObject> roots)
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in roots) Collect(go, list, true);
            foreach (Behaviour b in list.OrderBy(b => OrderOf(b.GetType()))) Wake(b);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (was == go.activeInHierarchy) return;
            if (!was)
            {
                Activate(new[] { go });
                // The screen: a panel with graphics that appears is shown (its texts print as they change).
                if (go.GetComponentInChildren<UI.Graphic>() != null) Output("[" + PathOf(go.transform) + "] (shown)");
                return;
            }
            foreach (Behaviour b in Collect(go, new List<Behaviour>(), false))
            {
                Sleep(b);
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            }
        }

        internal static void DestroyLater(Object obj, float t)
        {
            if ((object)obj == null) return;
            if (t > 0f) timed.Add((obj, Time.time + t));
            else toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.wasDestroyed) return;
            switch (o)
            {
                case GameObject go:
                    List<Behaviour> list = Collect(go, new List<Behaviour>(), false);
                    foreach (Behaviour b in list) Sleep(b);
                    foreach (Behaviour b in list) if (b.wasAwoken && !b.wasDestroyed) Send(b, "OnDestroy");
                    go.transform.parent?.children.Remove(go.transform);
                    MarkDestroyed(go);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component. Destroy the game object instead.");
                    break;
                case Component c:
                    if (c is Behaviour cb) { Sleep(cb); if (cb.wasAwoken) Send(cb, "OnDestroy"); }
                    c.gameObject.components.Remove(c);
                    c.wasDestroyed = true;
                    break;
                default:
                    o.wasDestroyed = true;
                    break;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.wasDestroyed = true;
            foreach (Component c in go.components) c.wasDestroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // ---- scenes and scene content ----

        public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.registered[buildIndex] = (name, build);

        internal static SceneData SceneForNew() => building ?? SceneManager.active;

        // Builds a scene: the roots made by CreateSceneObject get Awake/OnEnable after build() has returned.
        internal static void Build(SceneData scene, Action build)
        {
            var outer = (building, pendingActivation);
            building = scene;
            pendingActivation = new List<GameObject>();
            List<GameObject> roots;
            try { build(); }
            finally
            {
                roots = pendingActivation;
                (building, pendingActivation) = outer;
            }
            foreach (GameObject root in roots) root.suspended = false;
            Activate(roots);
        }

        public static GameObject CreateSceneObject(string name, params Type[] components)
        {
            GameObject go = CreatePrefab(name, components);
            go.sceneData = SceneForNew();
            if (pendingActivation != null) { pendingActivation.Add(go); return go; }
            go.suspended = false;
            Activate(new[] { go });
            return go;
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true);
            foreach (Type t in components) go.AddComponent(t);
            Fill(go, 0);
            return go;
        }

        // Each empty serialized Component/GameObject reference gets a new blank child carrying that type.
        static void Fill(GameObject go, int depth)
        {
            if (depth >= 3) return;
            foreach (Component c in go.components.ToArray())
                foreach (FieldInfo f in Serial.Fields(c.GetType()))
                {
                    Type t = f.FieldType;
                    // Unlike a Unity scene, where an unassigned reference stays null, here such a
                    // field gets a blank child object. Fields of abstract type, fields that
                    // already hold a value and fields more than three levels of children down stay
                    // as they are.
                    if (t.IsAbstract || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) || f.GetValue(c) != null) continue;
                    var child = new GameObject(f.Name, true);
                    child.transform.Reparent(go.transform, false);
                    child.suspended = false;
                    f.SetValue(c, t == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(t) ? child.transform : (object)child.AddComponent(t));
                    Fill(child, depth + 1);
                }
        }

        public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        // The live object that is the index-th (0 first) whose path ends with that path: list entries share one name.
        public static GameObject Find(string path, int index) =>
            objects.Where(o => o.activeInHierarchy && ("/" + PathOf(o.transform)).EndsWith("/" + path)).ElementAtOrDefault(index);

        // ---- host events ----

        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.wasAwoken && !b.wasDestroyed) Send(b, "OnApplicationPause", paused);
        }

        public static void SendApplicationQuit()
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.wasAwoken && !b.wasDestroyed) Send(b, "OnApplicationQuit");
        }

        public static void PressKey(KeyCode key) => Input.Press(key);

        // A tap, as the input module sends it: pointer down, up and click to the object's components.
        public static void Tap(GameObject target) => Pointer(target, NewPointer(), "OnPointerDown", "OnPointerUp", "OnPointerClick");

        // A long press, as the input module sends it: pointer enter and down, the frames held, then up, click and exit.
        public static void Hold(GameObject target, int frames)
        {
            var data = NewPointer();
            Pointer(target, data, "OnPointerEnter", "OnPointerDown");
            RunFrames(frames);
            Pointer(target, data, "OnPointerUp", "OnPointerClick", "OnPointerExit");
        }

        static EventSystems.PointerEventData NewPointer() =>
            new EventSystems.PointerEventData(EventSystems.EventSystem.current) { button = EventSystems.PointerEventData.InputButton.Left };

        static void Pointer(GameObject target, EventSystems.PointerEventData data, params string[] messages)
        {
            // Each message goes by method name to the target's own behaviours, so a method with a
            // matching name gets it even without the handler interface. Unity's event system
            // instead sends each event through the handler interface to the first object up the
            // hierarchy that implements it.
            foreach (string message in messages)
                foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>()) Call(b, message, data);
        }

        public static void Reset()
        {
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToArray()) DestroyNow(go);
                objects.RemoveAll(o => o.wasDestroyed);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            ops.Clear();
            pendingStart.Clear();
            callbacks.Clear();
            lock (posted) posted.Clear();
            toDestroy.Clear();
            timed.Clear();
            frame = 0;
            SceneManager.Clear();
            Resources.cache.Clear();
            Time.Reset();
            Input.Reset();
            // Unity seeds Random differently on each start, but every Reset here seeds it the same
            // way, so the random sequence after a reset repeats from run to run.
            Random.InitState(0);
            Debug.unityLogger.logEnabled = true;
            Application.ClearHandlers();
        }
    }
}
