// Stand-in for the UnityEngine core (objects, components, transforms, messages, coroutines, time,
// logging, PlayerPrefs); not Unity. The Unity player's part is played by UnityStandIn.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int nextId;
        internal readonly int instanceId = ++nextId;
        internal bool destroyed;
        internal bool dontDestroyOnLoad;
        private string objectName = "";
        public HideFlags hideFlags;

        public string name
        {
            get => this is Component c && c.gameObject is GameObject g ? g.name : objectName;
            set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else objectName = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => instanceId;

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) target = c.gameObject;
            // A component or child object marks its whole root hierarchy here, whereas Unity
            // applies DontDestroyOnLoad only to a root GameObject or a component on one, and logs
            // a warning for any other object.
            if (target is GameObject g) g.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            Engine.Find(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            Engine.Find(typeof(T), includeInactive).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        /// <summary>
        /// Any string can be set as a tag here, and CompareTag just compares it; Unity reports an
        /// error when a tag that is not defined in the project's tag list is set or compared.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = new Transform();
            Engine.Attach(this, transform);
            Engine.gameObjects.Add(this);
            foreach (Type t in types) AddComponent(t);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        /// <summary>
        /// Every object reports the active scene in this stub, unlike Unity, where this is the
        /// scene the object belongs to, such as the separate scene that holds DontDestroyOnLoad
        /// objects.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            Engine.ChangeActivation(this, () => active = value);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            // A required type that cannot be created (an interface) is not added, as in Unity.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1 })
                    if (r != null && !r.IsAbstract && GetComponent(r) is null) AddComponent(r);
            // DisallowMultipleComponent is not checked here, so a second copy of such a component
            // is added; Unity refuses it with an error and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.FillSerialized(c);
            Engine.Attach(this, c);
            Engine.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Engine.Subtree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (var root in Engine.gameObjects.Where(g => !g.destroyed && g.transform.parent is null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) t = root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.gameObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.gameObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.tag == t;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this)) co.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.FillSerialized(so);
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component
    {
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => parentTransform is null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform is null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRot.eulerAngles;
        public Vector3 lossyScale => parentTransform is null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent => parentTransform;
        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            Engine.ChangeActivation(gameObject, () =>
            {
                parentTransform?.children.Remove(this);
                parentTransform = newParent;
                newParent?.children.Add(this);
                if (!worldPositionStays) return;
                position = pos;
                rotation = rot;
                Vector3 ps = newParent is null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            });
        }
        internal void DetachFromParent() { parentTransform?.children.Remove(this); parentTransform = null; }

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform is null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
            return Vector3.Scale(Inverse(localScl), Quaternion.Inverse(localRot) * (inParent - localPos));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);
        private static Vector3 Inverse(Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : 1f / s.x, s.y == 0 ? 0 : 1f / s.y, s.z == 0 ? 0 : 1f / s.z);

        public void Rotate(Vector3 euler) => localRotation = localRot * Quaternion.Euler(euler);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRot * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Transform target)
        {
            Vector3 d = target.position - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
                if (t is null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == p) return true;
            return false;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float until = -1f;
        private readonly float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitingOn;
        private float resumeAt;
        private int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>True when what the routine waits on lets it go on, after this frame's Update.</summary>
        internal bool Ready()
        {
            switch (waitingOn)
            {
                case null: return Time.frameCount > yieldFrame;
                case WaitForSeconds _: return Time.frameCount > yieldFrame && Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case IEnumerator e: return Time.frameCount > yieldFrame && !e.MoveNext();
                // Any other yielded value, such as a number, lets the routine go on at the next
                // coroutine pass. That pass can come later in the same frame when the value was
                // yielded from Start or Update, since RunCoroutines follows them in Frame. Unity
                // treats such a value like null and resumes only on the next frame.
                default: return true;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogException(e, owner); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object current = top.Current;
                waitingOn = current;
                yieldFrame = Time.frameCount;
                if (current is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) continue;
                    return;
                }
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                if (current is Coroutine c && c.done) continue;
                return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attributes drop their arguments in the stub, while Unity's Header, Tooltip,
    /// InspectorName, Range, Min and TextArea attributes keep them in public fields for the
    /// inspector to read.
    /// </summary>
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class InspectorNameAttribute : Attribute { public InspectorNameAttribute(string displayName) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public static class Time
    {
        /// <summary>
        /// Time.time keeps the frame's time even while FixedUpdate runs here, whereas Unity returns
        /// Time.fixedTime inside FixedUpdate.
        /// </summary>
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This clock advances only when Engine.Frame adds the frame's unscaled delta, so it stands
        /// still within a frame and WaitForSecondsRealtime counts frame deltas. Unity's
        /// realtimeSinceStartup reads the real clock and also moves on during a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        internal static float frameDeltaTime;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDeltaTime;
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = unscaledTime = frameDeltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            inFixed = false;
        }
    }

    public enum LogType { Error, Warning = 2, Log, Exception }

    public static class Debug
    {
        private static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
            Console.WriteLine(prefix + text);
            Application.RaiseLog(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.ToString());
        public static void LogException(Exception e, Object context) => LogException(e);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace argument is always empty here; Unity passes the message's stack trace,
        /// as far as its stack trace logging settings allow.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
        public static bool isPlaying => true;
        /// <summary>
        /// Quit only writes a log line here; in a Unity player it closes the application.
        /// </summary>
        public static void Quit() => Debug.Log("Application.Quit");
        internal static void Reset() => logMessageReceived = null;
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 here, unlike Unity, where width and height
        /// follow the actual window or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory, Engine.Reset clears them and Save does nothing; Unity keeps
        /// PlayerPrefs in persistent storage that outlasts the run.
        /// </summary>
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        public static void Save() { }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        // Unity's built-in layers; the project's own layers take the next free user slots as they
        // are first named, standing in for the project's layer settings.
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        private static readonly List<string> names = new List<string>();
        internal static void Reset() { names.Clear(); names.AddRange(builtIn); names.AddRange(new string[2]); }
        static LayerMask() => Reset();
        /// <summary>
        /// A name missing from the list gets a new index here: the first one gets 8, after the six
        /// built-in names and two empty slots, up to index 31. Unity's NameToLayer returns -1 for
        /// any name not defined in its layer settings.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count >= 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    /// <summary>
    /// What the Unity player does with the objects: lifetime, messages, the frame loop. Internal to
    /// the stand-in; UnityStandIn.Host drives it.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        private static float fixedAccumulator;

        /// <summary>Per-frame work of the stand-in's own components (agents, directors, physics).</summary>
        internal static event Action<float> BeforeUpdate;
        internal static event Action<float> FixedStep;
        internal static event Action ResetStatics;

        internal static void Attach(GameObject go, Component c)
        {
            c.owner = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (GameObject g in gameObjects.ToList())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Unity's serializer leaves no serialized array, list, string, UnityEvent or [Serializable]
        // class field null.
        internal static void FillSerialized(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly;
                    if (!serialized || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft)
                             && ((ft.Attributes & TypeAttributes.Serializable) != 0 || typeof(Events.UnityEventBase).IsAssignableFrom(ft))
                             && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        value = Activator.CreateInstance(ft, true);
                        FillSerialized(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return methodCache[(type, name)] = m;
        }

        /// <summary>Calls a message by name as Unity does; an IEnumerator result runs as a coroutine.</summary>
        internal static void Send(object target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) return;
            int n = m.GetParameters().Length;
            if (n > args.Length) return;
            try
            {
                object result = m.Invoke(target, n == 0 ? null : args.Take(n).ToArray());
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Makes a change that may activate or deactivate the subtree, then sends the messages.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var before = Subtree(root).Select(g => (g, g.activeInHierarchy)).ToList();
            change();
            foreach (var (g, was) in before) ActivationChanged(g, was);
        }

        private static void ActivationChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (now == wasActive) return;
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed) continue;
                if (now) Wake(mb);
                else
                {
                    Sleep(mb);
                    mb.StopAllCoroutines();
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy || mb.destroyed) return;
            if (mb.enabled) Wake(mb);
            else Sleep(mb);
        }

        internal static void ScheduleDestroy(Object obj, float at) => pendingDestroy.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToList()) if (!(c is Transform)) DestroyNow(c);
                g.transform.DetachFromParent();
                g.transform.destroyed = true;
                g.destroyed = true;
                gameObjects.Remove(g);
                return;
            }
            if (obj is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy) Sleep(mb);
                if (mb.awoken) Send(mb, "OnDestroy");
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
            }
            if (obj is Component comp && !(obj is Transform)) comp.gameObject.components.Remove(comp);
            obj.destroyed = true;
        }

        private static List<MonoBehaviour> Live() =>
            behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy).ToList();

        private static void Call(string message)
        {
            foreach (MonoBehaviour b in Live())
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy && b.started) Send(b, message);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.Ready()) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>One frame of the Unity player loop.</summary>
        internal static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.frameDeltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.frameDeltaTime;

            foreach (MonoBehaviour b in Live())
                if (!b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }

            fixedAccumulator += Time.frameDeltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixed = true;
                Call("FixedUpdate");
                FixedStep?.Invoke(Time.fixedDeltaTime);
                Time.inFixed = false;
            }

            BeforeUpdate?.Invoke(Time.frameDeltaTime);
            Call("Update");
            RunCoroutines();
            Call("LateUpdate");

            foreach (var (obj, at) in pendingDestroy.ToList())
                if (at <= Time.time)
                {
                    pendingDestroy.Remove((obj, at));
                    if (!obj.destroyed) DestroyNow(obj);
                }
            Input.EndFrame();
        }

        internal static void Reset()
        {
            // As at a scene's unload, the objects get OnDisable and OnDestroy.
            foreach (GameObject g in gameObjects.ToList())
                if (!g.destroyed && g.transform.parent is null) DestroyNow(g);
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            fixedAccumulator = 0f;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            LayerMask.Reset();
            Random.Reset();
            Application.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            ResetStatics?.Invoke();
        }
    }
}
