// Stand-in for the game engine (Unity), which can't be had here: a plain object model for one scene
// (objects, components, hierarchy, prefabs and their cloning), the engine's messages found by name,
// coroutines, Invoke and a frame loop that the host calls (Engine). Not a rebuilt engine: only what
// the game's scripts call, written from those calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>A destroyed object compares equal to null, as the game's null checks expect.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other == null ? destroyed : ReferenceEquals(this, other); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        /// <summary>
        /// Destruction happens at once here and sends no OnDisable or OnDestroy, while Unity waits
        /// until the end of the frame and sends both. So right after Destroy(go), go == null is
        /// already true here but stays false in Unity until that frame ends.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                go.transform.SetParentInternal(null);
                Engine.DestroyTree(go);
            }
            else if (component != null)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>Clones the whole hierarchy under parent, keeping the original's local values.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Clone(original, null, true, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Components of active, undestroyed scene objects; prefabs are never found.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is T)
                    {
                        result.Add((T)(object)c);
                    }
                }
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool prefab;
        private bool active = true;
        private Transform ownTransform;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool prefab, Type[] types)
        {
            this.name = name;
            this.prefab = prefab;
            ownTransform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(ownTransform);
            Engine.objects.Add(this);
            foreach (Type type in types)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get { return ownTransform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        /// <summary>False for destroyed objects and for everything under a host-made prefab.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active)
                {
                    return false;
                }
                Transform parent = ownTransform.parent;
                return parent == null ? !prefab : parent.gameObject.activeInHierarchy;
            }
        }

        internal void SetActiveInternal(bool value)
        {
            active = value;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Engine.Sync(this);
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Sync(this);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
            {
                if (c is T)
                {
                    result.Add((T)(object)c);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.active)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children.ToArray())
            {
                Collect(child.gameObject, includeInactive, result);
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    Engine.Sync(gameObject);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool onEnabled;
        [NonSerialized] internal bool started;

        /// <summary>Runs at once up to the first yield; ends when the object is deactivated or destroyed.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                // Unity reports this case as an error through Debug.LogError, while here it is a
                // plain log line.
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartRoutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Call { owner = this, method = methodName, at = Time.exactTime + time });
        }
    }

    public class Transform : Component
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        private Vector3 local;
        private Vector3 scale = Vector3.one;
        private Vector3 euler;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 localPosition { get { return local; } set { local = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }

        /// <summary>World position: the parent's position plus localPosition (no parent scale or turn).</summary>
        public Vector3 position
        {
            get { return parentTransform == null ? local : parentTransform.position + local; }
            set { local = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 localEulerAngles { get { return Normalize(euler); } set { euler = value; } }

        public Vector3 eulerAngles
        {
            // Parent and local angles are added axis by axis. This matches Unity's composition of
            // rotations only when both turns share one axis, as with z-only 2D turns: a parent at
            // z 350 and a child at z 20 give 370, which Normalize wraps to 10.
            get { return parentTransform == null ? localEulerAngles : Normalize(parentTransform.eulerAngles + euler); }
            set { euler = parentTransform == null ? value : value - parentTransform.eulerAngles; }
        }

        public Quaternion rotation { get { return Quaternion.Euler(eulerAngles); } set { eulerAngles = value.eulerAngles; } }

        public Vector3 right
        {
            get
            {
                // Only the z angle is used, so this equals Unity's right vector only while the x
                // and y angles stay zero.
                float z = eulerAngles.z * Mathf.Deg2Rad;
                return new Vector3(Mathf.Cos(z), Mathf.Sin(z), 0);
            }
        }

        private static Vector3 Normalize(Vector3 v)
        {
            return new Vector3(Mathf.Repeat(v.x, 360f), Mathf.Repeat(v.y, 360f), Mathf.Repeat(v.z, 360f));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            // The angles are added to the local Euler angles, while Unity's Rotate turns in local
            // space. The two give the same result only for turns about a single axis.
            euler += new Vector3(xAngle, yAngle, zAngle);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            SetParentInternal(newParent);
            // Only the world position is kept here, while Unity's SetParent with
            // worldPositionStays also keeps the world rotation and scale.
            if (worldPositionStays)
            {
                position = world;
            }
            Engine.Sync(gameObject);
        }

        internal void SetParentInternal(Transform newParent)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        /// <summary>A child by name, or a path of names separated by "/".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }
    }

    public class RectTransform : Transform { }

    public static class Time
    {
        internal static double exactTime;
        internal static double exactUnscaledTime;

        public static float time { get { return (float)exactTime; } }
        public static float unscaledTime { get { return (float)exactUnscaledTime; } }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The host's side of the engine: a fresh scene, prefabs kept out of it, and the frame loop.
    /// </summary>
    public static class Engine
    {
        internal struct Call
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public Coroutine handle;
            public Coroutine waitFor;
            public double until;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Call> invokes = new List<Call>();
        internal static readonly List<Func<bool>> tickers = new List<Func<bool>>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Destroys every object and resets time, input, sound and screen state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                DestroyTree(go);
            }
            objects.Clear();
            invokes.Clear();
            tickers.Clear();
            routines.Clear();
            Physics2D.contacts.Clear();
            Time.exactTime = 0;
            Time.exactUnscaledTime = 0;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Input.mousePosition = Vector3.zero;
            Input.mouseButtonHeld = false;
            Input.BeginFrame();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            Application.platform = RuntimePlatform.LinuxPlayer;
        }

        /// <summary>An object that is not in the scene: never found, updated or simulated, only cloned.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            return new GameObject(name, true, components);
        }

        /// <summary>
        /// One frame of Time.fixedDeltaTime: Start where due, FixedUpdate, a physics step, Update, then
        /// the coroutines, Invokes and tweens whose time has come.
        /// </summary>
        public static void Frame()
        {
            Input.BeginFrame();
            Time.frameCount++;
            // Each frame runs FixedUpdate and the physics step exactly once, with this scaled
            // step. At timeScale 0.5 both advance 0.01 s, whereas Unity keeps each fixed step at
            // fixedDeltaTime and runs FixedUpdate less often.
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.exactTime += Time.deltaTime;
            Time.exactUnscaledTime += Time.fixedDeltaTime;
            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && IsLive(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (IsLive(b))
                {
                    Send(b, "FixedUpdate");
                }
            }
            Physics2D.Step(Time.deltaTime);
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (IsLive(b))
                {
                    Send(b, "Update");
                }
            }
            RunRoutines();
            RunInvokes();
            foreach (Func<bool> ticker in tickers.ToArray())
            {
                if (!ticker())
                {
                    tickers.Remove(ticker);
                }
            }
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            double end = Time.exactTime + seconds - 1e-6;
            while (Time.exactTime < end)
            {
                Frame();
            }
        }

        private static bool IsLive(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        /// <summary>Calls a message method by name whatever its access, as the engine does.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // An exception from a message is rethrown with its own stack trace and ends the
                // frame, while Unity logs it and goes on with the other scripts.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.FullName + "." + name + "/" + parameterCount;
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        /// <summary>
        /// After a change of activity, parent or component: Awake for components that now first sit
        /// on an active object, then OnEnable or OnDisable where that changed, and the coroutines of
        /// objects no longer active end.
        /// </summary>
        internal static void Sync(GameObject root)
        {
            MonoBehaviour[] all = root.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (MonoBehaviour b in all)
            {
                if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
            foreach (MonoBehaviour b in all)
            {
                bool on = b.awoken && IsLive(b);
                if (on != b.onEnabled)
                {
                    b.onEnabled = on;
                    Send(b, on ? "OnEnable" : "OnDisable");
                }
            }
            routines.RemoveAll(r => r.owner.destroyed || !r.owner.gameObject.activeInHierarchy);
        }

        internal static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children)
            {
                DestroyTree(child.gameObject);
            }
            objects.Remove(go);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body, handle = new Coroutine() };
            if (Step(routine))
            {
                routines.Add(routine);
            }
            return routine.handle;
        }

        private static bool Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routine.handle.done = true;
                return false;
            }
            object current = routine.body.Current;
            var wait = current as WaitForSeconds;
            routine.waitFor = current as Coroutine;
            routine.until = Time.exactTime + (wait != null ? wait.seconds : 0);
            routine.frame = Time.frameCount;
            return true;
        }

        private static void RunRoutines()
        {
            foreach (Routine routine in routines.ToArray())
            {
                if (!routines.Contains(routine))
                {
                    continue;
                }
                if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(routine);
                    continue;
                }
                bool due = routine.waitFor != null ? routine.waitFor.done : routine.frame < Time.frameCount && Time.exactTime >= routine.until - 1e-4;
                if (due && !Step(routine))
                {
                    routines.Remove(routine);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (Call call in invokes.ToArray())
            {
                if (Time.exactTime < call.at - 1e-4)
                {
                    continue;
                }
                invokes.Remove(call);
                if (!call.owner.destroyed)
                {
                    Send(call.owner, call.method);
                }
            }
        }

        internal static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParentInternal(parent);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (place)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            copy.prefab = false;
            Sync(copy);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, true, new[] { source.transform.GetType() });
            copy.SetActiveInternal(source.activeSelf);
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c != source.transform)
                {
                    var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(clone);
                    map[c] = clone;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.prefab = false;
                childCopy.transform.SetParentInternal(copy.transform);
            }
            return copy;
        }

        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is GameObject)
            {
                return;
            }
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field that is neither NonSerialized nor readonly is copied, including
                    // private ones without SerializeField, and references to other objects are
                    // shared rather than copied. Unity's Instantiate copies only serialized fields
                    // and gives the clone its own lists and serializable objects.
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly)
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>References into the original hierarchy point at the clone's matching parts.</summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            Object mapped;
            if ((object)obj != null && map.TryGetValue(obj, out mapped))
            {
                return mapped;
            }
            Array array = value as Array;
            // Only arrays are remapped, so a List field in the clone is the very same list as the
            // original's and still points into the original hierarchy, while Unity remaps lists
            // too.
            if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }
    }

    public static class Input
    {
        private static bool wasHeld;
        private static bool down;
        private static bool up;

        public static Vector3 mousePosition { get; set; }

        /// <summary>Set by the host: whether the first mouse button (a touch) is held this frame.</summary>
        public static bool mouseButtonHeld { get; set; }

        internal static void BeginFrame()
        {
            down = mouseButtonHeld && !wasHeld;
            up = !mouseButtonHeld && wasHeld;
            wasHeld = mouseButtonHeld;
        }

        /// <summary>
        /// Only button 0 is tracked and other buttons always read false, unlike Unity, which also
        /// reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButton(int button) { return button == 0 && wasHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    /// <summary>
    /// platform can be set here, while Unity's Application.platform is read-only and reports the
    /// device the player runs on.
    /// </summary>
    public static class Application
    {
        /// <summary>Set by the host; this machine's platform by default.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static void OpenURL(string url)
        {
            Console.WriteLine("Open URL: " + url);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed and settable here, while Unity reports the real screen or
        /// window size and offers no setter.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    /// <summary>
    /// Kept in a plain text file beside the program (PlayerPrefs.txt: a line for each key, with its
    /// type i, f or s, the key and the value), read at first use and written at each change, so that
    /// a later start finds what an earlier one saved. DeleteAll empties it.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, object> values;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                    {
                        string[] p = line.Split('\t');
                        values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(p[2], CultureInfo.InvariantCulture)
                            : p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)Uri.UnescapeDataString(p[2]);
                    }
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Each change is written to disk at once here, while Unity keeps changes in memory
            // until PlayerPrefs.Save or quit.
            Save();
        }

        private static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string value = pair.Value is string ? Uri.EscapeDataString((string)pair.Value) : ((IFormattable)pair.Value).ToString(null, CultureInfo.InvariantCulture);
                lines.Add((pair.Value is int ? "i" : pair.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(pair.Key) + "\t" + value);
            }
            File.WriteAllLines(file, lines);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    /// <summary>Reads text assets from the Resources folder beside the program.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            // Only a .txt file at the path is read, and always as a TextAsset, while Unity's
            // Resources.Load also loads sprites, sounds and other asset types.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file))
            {
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioClip : Object { }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    /// <summary>Plays nothing: prints the clip's name, or that it is muted.</summary>
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get { return false; } }

        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine(AudioListener.volume == 0 ? "Sound (muted): " + clip.name : "Sound: " + clip.name);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        /// <summary>max excluded.</summary>
        public static int Range(int min, int max) { return min >= max ? min : generator.Next(min, max); }

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }
    }

    /// <summary>Device calls; no device here, so nothing is called and nothing is returned.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
