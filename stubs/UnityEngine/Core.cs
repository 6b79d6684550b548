// Stand-in for Unity's object model and player loop (not Unity's code): objects, components, transforms,
// Instantiate, messages, coroutines and one frame step for the host (the example and the tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.objectName : objectName; }
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) PlayerLoop.destroyQueue.Add(obj);
        }

        /// <summary>
        /// Unity clones a component's whole GameObject and returns the matching component of the
        /// copy. In this stub, passing a component fails, because Clone casts the original to
        /// GameObject.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, position, rotation, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, null, null, parent); }
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null, null); }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        Transform transformComponent;
        bool active = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transformComponent = Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            all.Add(this);
            foreach (Type t in componentTypes)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            }
        }
        // Used by Instantiate: an object with a transform and no messages yet.
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeInHierarchy); }
        }

        internal void SetActiveSilently(bool value) { active = value; }

        public void SetActive(bool value)
        {
            if (active == value) return;
            List<GameObject> tree = Hierarchy();
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            active = value;
            PlayerLoop.ActiveChanged(tree, before);
        }

        internal List<GameObject> Hierarchy()
        {
            var list = new List<GameObject> { this };
            for (int i = 0; i < list.Count; i++)
            {
                // The list is built breadth-first, since each child is appended and visited later,
                // so GetComponentInChildren returns the first match by depth level. Unity searches
                // depth-first, so when two branches both hold a match the two can pick different
                // components.
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            }
            return list;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.requiredType == typeof(RectTransform)) MakeRectTransform();
                else if (GetComponent(req.requiredType) == null) AddComponent(req.requiredType);
            }
            if (type == typeof(RectTransform)) { MakeRectTransform(); return transform; }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) PlayerLoop.Wake(mb);
            return c;
        }

        void MakeRectTransform()
        {
            if (transformComponent is RectTransform) return;
            var rect = new RectTransform();
            transformComponent.CopyTo(rect);
            rect.owner = this;
            foreach (Transform child in rect.children) child.parentTransform = rect;
            if (rect.parentTransform != null) rect.parentTransform.children[rect.parentTransform.children.IndexOf(transformComponent)] = rect;
            components[components.IndexOf(transformComponent)] = rect;
            transformComponent = rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Hierarchy().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject g in all) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) PlayerLoop.Wake(mb); else PlayerLoop.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            // The routine runs to its first yield at once, as in Unity. It is started even when
            // the object is inactive, whereas Unity refuses to start a coroutine on an inactive
            // object.
            PlayerLoop.Advance(coroutine);
            if (!coroutine.done) PlayerLoop.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        internal virtual void CopyTo(Transform other)
        {
            other.localPositionValue = localPositionValue;
            other.localRotationValue = localRotationValue;
            other.localScaleValue = localScaleValue;
            other.parentTransform = parentTransform;
            other.children = children;
        }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        internal void SetParentSilently(Transform newParent)
        {
            parentTransform = newParent;
            newParent.children.Add(this);
        }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            List<GameObject> tree = gameObject.Hierarchy();
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(p.x == 0 ? 0 : worldScale.x / p.x, p.y == 0 ? 0 : worldScale.y / p.y, p.z == 0 ? 0 : worldScale.z / p.z);
            }
            PlayerLoop.ActiveChanged(tree, before);
        }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0) rotation = Quaternion.LookRotation(direction);
        }

        public void Rotate(Vector3 eulers) { localRotationValue = localRotationValue * Quaternion.Euler(eulers); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal override void CopyTo(Transform other)
        {
            base.CopyTo(other);
            if (other is RectTransform rect) rect.sizeDelta = sizeDelta;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Each frame is a fixed 0.02 s, equal to fixedDeltaTime, so every Step runs exactly one
        /// FixedUpdate and one physics step. Unity measures deltaTime per frame and may run zero or
        /// several FixedUpdates in a frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type requiredType;
        public RequireComponent(Type requiredType) { this.requiredType = requiredType; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    // The host's player loop: one Step is one frame.
    public static class PlayerLoop
    {
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Run("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            Run("Update");
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (c.lastFrame < Time.frameCount && Time.time >= c.resumeAt) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            Run("LateUpdate");

            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        public static void Reset()
        {
            GameObject.all.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
            Resources.registry.Clear();
            Mirror.NetworkServer.Shutdown();
        }

        static void Run(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && b.isActiveAndEnabled) Send(b, message);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in GameObject.all.ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components) if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
            }
            return list;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // A Start that returns IEnumerator is only invoked here, and an iterator body does
                // not run until MoveNext, so none of its code executes. Unity would start such a
                // Start as a coroutine.
                method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a script is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        // Awake once, then OnEnable, for a behaviour that is (now) enabled on an active object.
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void ActiveChanged(List<GameObject> tree, bool[] before)
        {
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now == before[i]) continue;
                if (!now) coroutines.RemoveAll(c => c.owner.gameObject == tree[i]);
                foreach (MonoBehaviour b in tree[i].components.OfType<MonoBehaviour>().ToList())
                {
                    if (now) Wake(b); else Disable(b);
                }
            }
        }

        internal static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            try
            {
                c.done = !c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                c.done = true;
            }
            // Only WaitForSeconds delays the routine. Any other yielded value, including a
            // Coroutine, resumes it on the next Step, whereas Unity waits for a yielded coroutine
            // to finish.
            if (!c.done) c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                List<GameObject> tree = g.Hierarchy();
                foreach (GameObject go in tree)
                {
                    foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                    {
                        Disable(b);
                        if (b.awoken) Send(b, "OnDestroy");
                    }
                }
                if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
                foreach (GameObject go in tree)
                {
                    go.destroyed = true;
                    foreach (Component c in go.components) c.destroyed = true;
                    GameObject.all.Remove(go);
                    coroutines.RemoveAll(c => c.owner.gameObject == go);
                }
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    Disable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    coroutines.RemoveAll(co => co.owner == b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                o.destroyed = true;
            }
        }
    }

    // Instantiate: clones a hierarchy as Unity does (fresh instances, serialized fields copied, references
    // into the cloned hierarchy pointed at the clones), then Awake/OnEnable.
    static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject, GameObject)>();
            GameObject root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                for (int i = 1; i < from.components.Count; i++) CopyFields(from.components[i], to.components[i], map);
            }
            if (parent != null) root.transform.SetParentSilently(parent);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var (_, to) in pairs) GameObject.all.Add(to);
            foreach (var (_, to) in pairs)
            {
                if (!to.activeInHierarchy) continue;
                foreach (MonoBehaviour b in to.components.OfType<MonoBehaviour>().ToList()) PlayerLoop.Wake(b);
            }
            return root;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform);
            clone.tag = source.tag;
            clone.layer = source.layer;
            if (!source.activeSelf) clone.SetActiveSilently(false);
            source.transform.CopyTo(clone.transform);
            clone.transform.children = new List<Transform>();
            clone.transform.parentTransform = parent;
            if (parent != null) parent.children.Add(clone.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(source.components[i].GetType(), true);
                c.owner = clone;
                clone.components.Add(c);
                map[source.components[i]] = c;
            }
            pairs.Add((source, clone));
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, clone.transform, map, pairs);
            return clone;
        }

        static readonly Assembly stubs = typeof(Object).Assembly;

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Game scripts keep their public and [SerializeField] fields; the stand-ins keep all their state.
                    bool serialized = t.Assembly == stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (!serialized || f.IsNotSerialized || f.IsInitOnly) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
                // Dictionaries are copied entry by entry with their values remapped, so the clone
                // gets the original's contents. Unity does not serialize dictionary fields, so its
                // clone keeps whatever the field initializer gave.
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) newDictionary[entry.Key] = Remap(entry.Value, map);
                    return newDictionary;
            }
            Type type = value.GetType();
            if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // An instance of a class that is not [Serializable] is returned unchanged, so the
            // clone shares that object with the original. Unity does not serialize such a field,
            // and its clone keeps its own initial value.
            return value;
        }
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger unityLogger = new Logger();

        public static void Log(object message) { Write(message); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static void Write(object message)
        {
            if (unityLogger.logEnabled) Console.Error.WriteLine(message);
        }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> registry = new Dictionary<string, Object>();

        // Host side: Unity reads these from the project's Resources folders.
        public static void Add(string path, Object asset) { registry[path] = asset; }

        public static Object Load(string path) { return registry.TryGetValue(path, out Object asset) ? asset : null; }
        public static Object Load(string path, Type type)
        {
            Object asset = Load(path);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }
}
