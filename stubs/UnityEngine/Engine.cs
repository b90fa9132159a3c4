// Stand-in for the Unity engine (UnityEngine.dll); this is not Unity itself. It has only the
// Unity-5-era members that the game's code calls, doing the plain work the code needs: a tree of
// GameObjects and Transforms with components, message methods called by name, Invoke and
// coroutines, stepped by a frame loop that the host runs (EngineLoop.cs). No rendering.
// No scene or prefab files exist, so lookups make what they don't find: Transform.Find/FindChild and
// GameObject.Find create a missing object on the path, GetComponent<T> adds a missing T,
// GetComponentInChildren<T> that finds none makes a child holding T, GetComponentInParent<T> that
// finds none adds T to the object itself, and Resources makes blank placeholders (Assets.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        // Unity's null semantics: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return a.destroyed;
            if (aNull) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Engine.QueueDestroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.QueueDestroy(obj, t); }
        public static void DestroyObject(Object obj) { Engine.QueueDestroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Engine.QueueDestroy(obj, t); }

        // An empty copy named "name(Clone)" under the parent, holding the scripts registered for
        // the prefab's path (Resources.PrefabScripts); Awake runs here if it is active.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject;
            // Anything but a GameObject throws here, unlike Unity, whose Instantiate also clones a
            // component (with its whole GameObject) or other asset; the copy made below also gets
            // none of the original's children or field values, which Unity would clone.
            if (source == null) throw new ArgumentException("the stand-in instantiates GameObjects only");
            var go = new GameObject(source.name + "(Clone)", parent, false, false);
            go.tag = source.tag;
            Type[] scripts;
            if (source.prefabPath != null && Resources.PrefabScripts.TryGetValue(source.prefabPath, out scripts))
                foreach (var type in scripts) go.AddComponent(type);
            go.SetActive(source.activeSelf);
            return (T)(Object)go;
        }

        // Active ones, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return Engine.objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).ToArray();
            return Engine.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)
                && (includeInactive || c.gameObject.activeInHierarchy)).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene;
        internal bool isAsset;
        internal string prefabPath;
        bool _activeSelf;
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null, true, false) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        // A child of parent (or a root of the scene that new roots go into), or a prefab asset
        // that is in no scene.
        internal GameObject(string name, Transform parent, bool active, bool asset)
        {
            this.name = name;
            _activeSelf = active;
            isAsset = asset;
            // Every object gets a RectTransform, unlike Unity, where a plain GameObject has a
            // Transform and only UI objects have a RectTransform.
            _transform = new RectTransform();
            _transform.go = this;
            _transform.awoken = true;
            components.Add(_transform);
            if (asset) return;
            Engine.objects.Add(this);
            Engine.components.Add(_transform);
            if (parent != null)
            {
                scene = parent.gameObject.scene;
                _transform.parentTransform = parent;
                parent.children.Add(_transform);
            }
            else
            {
                scene = Engine.TargetScene();
                scene.roots.Add(this);
            }
        }

        public Transform transform { get { return _transform; } }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !_activeSelf) return false;
                var parent = _transform.parentTransform;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        // OnEnable/OnDisable (and a first Awake) run here, synchronously.
        public void SetActive(bool value)
        {
            if (destroyed || _activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            Engine.ActivityChanged(this, wasActive);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T) return (T)(object)c;
            // Unity returns null when the object has no T; here a missing T is added, and null
            // comes back only when T can't be made.
            return (T)(object)Engine.MakeComponent(this, typeof(T));
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return _transform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (isAsset) return c;
            Engine.components.Add(c);
            if (activeInHierarchy && Engine.suspend == 0) Engine.Wake(c);
            return c;
        }

        public T GetComponentInChildren<T>()
        {
            foreach (var g in Engine.Tree(this))
                if (g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is T) return (T)(object)c;
            if (typeof(Transform).IsAssignableFrom(typeof(T)) || !Engine.CanMake(typeof(T))) return default(T);
            // None found: a child named after T holds one (the one made before, if there is).
            string childName = typeof(T).Name;
            foreach (var child in _transform.children)
                if (child.name == childName)
                    foreach (var c in child.gameObject.components)
                        if (c is T) return (T)(object)c;
            var made = new GameObject(childName, _transform, true, false);
            return made.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t.parentTransform)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components)
                        if (c is T) return (T)(object)c;
            return (T)(object)Engine.MakeComponent(this, typeof(T));
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            foreach (var g in Engine.Tree(this))
                if (g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is T) found.Add((T)(object)c);
            return found.ToArray();
        }

        // An active object on the path ('/' separated); a missing one is made on that path.
        public static GameObject Find(string name)
        {
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (var scene in Engine.scenes.ToArray())
                foreach (var root in scene.roots.ToArray())
                    foreach (var g in Engine.Tree(root))
                    {
                        if (g.name != parts[0] || !g.activeInHierarchy) continue;
                        var t = g.transform;
                        for (int i = 1; i < parts.Length && t != null; i++)
                            t = t.children.FirstOrDefault(c => c.name == parts[i] && c.gameObject.activeInHierarchy);
                        if (t != null) return t.gameObject;
                    }
            GameObject top = null;
            foreach (var scene in Engine.scenes)
            {
                top = scene.roots.FirstOrDefault(r => r.name == parts[0] && r.activeInHierarchy);
                if (top != null) break;
            }
            if (top == null) top = new GameObject(parts[0]);
            return parts.Length == 1 ? top : top.transform.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
        }

        // The newest active object with the tag, or null.
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Unity throws when the tag is not defined in its tag list; here any string is
            // accepted, and a tag that no active object has gives null.
            for (int i = Engine.objects.Count - 1; i >= 0; i--)
            {
                var g = Engine.objects[i];
                if (!g.destroyed && g.tag == tag && g.activeInHierarchy) return g;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        // World position: the plain sum of the parents' local positions.
        public Vector3 position
        {
            // Parents' scale and rotation are ignored, unlike Unity: a child at local (1,0,0)
            // under a parent at (1,0,0) scaled by 2 is at (2,0,0) here but at (3,0,0) in Unity.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            var g = gameObject;
            bool wasActive = g.activeInHierarchy;
            var world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else if (g.scene != null) g.scene.roots.Remove(g);
            parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                foreach (var o in Engine.Tree(g)) o.scene = parent.gameObject.scene;
            }
            else
            {
                if (g.scene == null || !g.scene.loaded)
                    foreach (var o in Engine.Tree(g)) o.scene = Engine.TargetScene();
                g.scene.roots.Add(g);
            }
            // Only the position is kept; in Unity worldPositionStays also keeps the world rotation
            // and scale.
            if (worldPositionStays) position = world;
            Engine.ActivityChanged(g, wasActive);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // The child on the path ('/' separated), inactive ones too; a missing one is made.
        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null) next = new GameObject(part, t, true, false).transform;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        // No rotation is kept: nothing reads it.
        public void LookAt(Vector3 worldPosition) { }
    }

    // Every GameObject's transform is a RectTransform.
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// The size is only stored and nothing in the engine reads it, whereas in Unity it sizes
        /// the rect against its anchors.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool enabledCalled, started;

        // The method is looked up by name (private ones too) when it is due; a delay of 0 fires on
        // a later frame.
        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(e => e.target == (object)this && e.method == methodName);
        }

        // Runs to the first yield now, then one step a frame; a yielded WWW waits for its request.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive object and logs an error; this
            // stub starts it on any object.
            var co = new Coroutine { owner = this, routine = routine };
            Engine.Step(co);
            if (!co.done) Engine.coroutines.Add(co);
            return co;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The argument is ignored: unlike Unity, adding a script that carries this attribute does
        /// not add the required component.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    // A loaded scene: its name and root objects.
    internal sealed class SceneData
    {
        public readonly string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
        public SceneData(string name) { this.name = name; }
    }

    // The frame loop and the object registry behind the public types.
    internal static class Engine
    {
        internal sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public int frame;
        }

        const double Epsilon = 1e-6;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, loadingScene;
        internal static int suspend;
        internal static int frame;
        internal static double time;
        internal static bool quit;
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // The scene that new root objects go into: the one being loaded, else the active one.
        internal static SceneData TargetScene()
        {
            if (loadingScene != null) return loadingScene;
            if (activeScene == null)
            {
                activeScene = new SceneData("");
                scenes.Add(activeScene);
            }
            return activeScene;
        }

        // The object and its descendants, depth-first, parent first.
        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var o in Tree(child.gameObject))
                    yield return o;
        }

        internal static bool CanMake(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        internal static Component MakeComponent(GameObject g, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return g.transform;
            if (g.destroyed || !CanMake(type)) return null;
            return g.AddComponent(type);
        }

        #region Messages
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo mi;
            if (!methods.TryGetValue(key, out mi))
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && mi == null; t = t.BaseType)
                    mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            return mi;
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            var mi = FindMethod(mb.GetType(), message);
            if (mi != null) Call(mb, mi);
        }

        static void Call(object target, MethodInfo mi)
        {
            try { mi.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // Runs a step of a listener or callback; what it throws is logged and the loop goes on.
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            Send(mb, "Awake");
            if (!mb.destroyed && !mb.enabledCalled && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void ActivityChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (now == wasActive) return;
            if (now) BecameActive(g);
            else BecameInactive(g);
        }

        // Awake (first time) and OnEnable for the components of an object that is now active in
        // hierarchy, and of its active children.
        static void BecameActive(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (!c.awoken)
                {
                    if (suspend == 0) Wake(c);
                }
                else
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.enabledCalled && !mb.destroyed)
                    {
                        mb.enabledCalled = true;
                        Send(mb, "OnEnable");
                    }
                }
            }
            foreach (var child in g.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) BecameActive(child.gameObject);
        }

        static void BecameInactive(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enabledCalled)
                {
                    mb.enabledCalled = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (var child in g.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.destroyed) BecameInactive(child.gameObject);
        }

        // Awake for every component of an active object that has not had it (after a scene load).
        internal static void WakeAll()
        {
            foreach (var scene in scenes.ToArray())
                foreach (var root in scene.roots.ToArray())
                    if (root.activeInHierarchy) BecameActive(root);
        }
        #endregion

        #region Destroy
        internal static void QueueDestroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.destroyed) return;
            destroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var g = obj as GameObject;
            if (g != null)
            {
                if (g.activeInHierarchy) BecameInactive(g);
                var parent = g.transform.parentTransform;
                if (parent != null) parent.children.Remove(g.transform);
                else if (g.scene != null) g.scene.roots.Remove(g);
                foreach (var o in Tree(g).ToArray())
                {
                    foreach (var c in o.components.ToArray())
                    {
                        var mb = c as MonoBehaviour;
                        if (mb != null && mb.awoken) Send(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    o.destroyed = true;
                }
                return;
            }
            // Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
            if (obj is Transform) return;
            var comp = obj as Component;
            if (comp != null)
            {
                var mb = comp as MonoBehaviour;
                if (mb != null && mb.enabledCalled)
                {
                    mb.enabledCalled = false;
                    Send(mb, "OnDisable");
                }
                if (mb != null && mb.awoken) Send(mb, "OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        internal static void DestroyScene(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) DestroyNow(root);
            scene.loaded = false;
        }

        internal static void Purge()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = destroys.Where(d => d.Value <= time + Epsilon).ToList();
                if (due.Count == 0) break;
                destroys.RemoveAll(d => d.Value <= time + Epsilon);
                foreach (var d in due) DestroyNow(d.Key);
            }
            Purge();
        }
        #endregion

        #region Invoke and coroutines
        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, due = time + delay, frame = frame });
        }

        static void RunInvokes()
        {
            var due = invokes.Where(e => e.frame < frame && e.due <= time + Epsilon).OrderBy(e => e.due).ToList();
            foreach (var e in due)
            {
                if (!invokes.Remove(e) || e.target.destroyed) continue;
                var mi = FindMethod(e.target.GetType(), e.method);
                if (mi == null) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                else Call(e.target, mi);
            }
        }

        internal static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) co.done = true;
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
            }
        }

        static void StepCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                // Only destroying the owner ends a coroutine here; in Unity, deactivating the
                // owner's GameObject stops its coroutines too.
                if (co.owner.destroyed) { co.done = true; continue; }
                var www = co.routine.Current as WWW;
                if (www != null && !www.isDone) www.WaitFrame();
                if (www != null && !www.isDone) continue;
                // Any other yielded value resumes the routine on the next frame, even those that
                // in Unity wait for seconds or for another coroutine to finish.
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
        #endregion

        #region Frame
        static MonoBehaviour[] Behaviours() { return components.OfType<MonoBehaviour>().ToArray(); }

        static void Broadcast(string message)
        {
            // There is no enabled flag: a behaviour gets these calls whenever it has started and
            // its object is active, where Unity also skips disabled behaviours.
            foreach (var mb in Behaviours())
                if (!mb.destroyed && mb.started && mb.gameObject.activeInHierarchy) Send(mb, message);
        }

        internal static void RunFrame()
        {
            frame++;
            // Each frame advances a fixed FrameStep rather than Unity's measured frame time, so
            // after n frames Time.time is n times FrameStep, whatever real time has passed.
            time += EngineLoop.FrameStep;
            Time.deltaTime = EngineLoop.FrameStep;
            Time.time = (float)time;
            Input.BeginFrame();
            SceneManager.ProcessPending();
            Purge();
            foreach (var mb in Behaviours())
            {
                if (mb.destroyed || !mb.awoken || mb.started || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            // FixedUpdate runs exactly once a frame here, while Unity runs it zero or more times a
            // frame to keep a fixed physics step.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            RunInvokes();
            StepCoroutines();
            Broadcast("LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (var scene in scenes.ToArray()) DestroyScene(scene);
            foreach (var g in objects.ToArray()) DestroyNow(g);
            objects.Clear();
            components.Clear();
            scenes.Clear();
            activeScene = loadingScene = null;
            suspend = 0;
            SceneManager.ClearPending();
            invokes.Clear();
            coroutines.Clear();
            destroys.Clear();
            frame = 0;
            time = 0;
            Time.deltaTime = 0f;
            Time.time = 0f;
            Input.EndFrame();
            Input.ClearPressed();
            quit = false;
            Resources.PrefabScripts.Clear();
            Resources.ClearCache();
            EventSystem.current = null;
        }
        #endregion
    }
}
