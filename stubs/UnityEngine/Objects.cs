// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and their life
// cycle (Awake, Start, Update, OnDestroy), coroutines and Instantiate, run by Engine's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        internal virtual bool IsAlive => !destroyed;

        static bool IsNull(Object o) => o is null || !o.IsAlive;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null || b is null) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }
        /// <summary>
        /// The delay is ignored here and the object is queued for destruction as if no delay were
        /// given, unlike Unity, which destroys it only after the delay has passed.
        /// </summary>
        public static void Destroy(Object obj, float delay) => Destroy(obj);

        internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = clone is Component c ? c.transform : (clone as GameObject)?.transform;
            t?.SetParent(parent, worldPositionStays);
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = clone is Component c ? c.transform : (clone as GameObject)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = Instantiate(original, parent);
            Transform t = clone is Component c ? c.transform : (clone as GameObject)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return GameObject.CloneTree(go, null);
            if (original is Component comp)
            {
                var map = new Dictionary<Object, Object>();
                GameObject clone = GameObject.CloneTree(comp.gameObject, map);
                return map[comp];
            }
            var copy = original.CloneObject();
            copy.destroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.AllComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.AllComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfFlag = true;
        internal SceneManagement.Scene scene;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            scene = Engine.SceneForNewObject();
            var tr = new Transform();
            Attach(tr);
            if (register) Engine.RegisterRoot(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => IsAlive && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            if (value) Engine.AwakePending(this);
        }

        void Attach(Component c)
        {
            c.owner = this;
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (type == typeof(RectTransform) || type.IsSubclassOf(typeof(Transform))) { ReplaceTransform((Transform)c); return c; }
            Attach(c);
            c.OnAttached();
            Engine.ComponentAdded(c);
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            Transform old = transform;
            t.owner = this;
            t.name = name;
            t.CopyFrom(old);
            components[0] = t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c.IsAlive && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => c.IsAlive).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!go.IsAlive || (!includeInactive && !go.activeInHierarchy)) return;
            list.AddRange(go.components.Where(c => c.IsAlive).OfType<T>());
            foreach (var child in go.transform.children.ToList()) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null && !(c is Object o && !o)) return c;
            }
            return default;
        }

        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// The name is compared whole in this stub, unlike Unity, where a name containing '/' is
        /// followed down the hierarchy like a path.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        // Clones the whole tree; references inside it are pointed at the clones.
        internal static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            map ??= new Dictionary<Object, Object>();
            var clones = new List<Component>();
            GameObject root = CloneNode(original, null, map, clones);
            root.name = original.name + "(Clone)";
            foreach (var c in clones) c.RemapReferences(map);
            Engine.RegisterRoot(root);
            foreach (var c in clones)
                if (c is not Transform) Engine.ComponentAdded(c);
            return root;
        }

        static GameObject CloneNode(GameObject original, Transform parent, Dictionary<Object, Object> map, List<Component> clones)
        {
            var go = new GameObject(original.name, false);
            go.activeSelfFlag = original.activeSelfFlag;
            go.layer = original.layer;
            go.tag = original.tag;
            map[original] = go;
            go.components.Clear();
            foreach (var c in original.components)
            {
                if (!c.IsAlive) continue;
                // MemberwiseClone copies every field shallowly, serialized or not, whereas Unity's
                // Instantiate copies only serialized fields and leaves the others as in a freshly
                // created instance.
                var copy = (Component)c.CloneObject();
                copy.destroyed = false;
                copy.owner = go;
                copy.ResetClone();
                go.components.Add(copy);
                map[c] = copy;
                clones.Add(copy);
            }
            go.transform.parentTransform = parent;
            go.transform.children = new List<Transform>();
            parent?.children.Add(go.transform);
            foreach (var child in original.transform.children)
                if (child.gameObject.IsAlive) CloneNode(child.gameObject, go.transform, map, clones);
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public virtual Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        internal override bool IsAlive => !destroyed && owner != null && !owner.destroyed;

        internal virtual void OnAttached() { }
        internal virtual void ResetClone() { }

        // After a clone, fields holding objects of the cloned tree are pointed at their clones.
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == nameof(owner) || f.FieldType.IsValueType) continue;
                    object v = f.GetValue(this);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(this, mapped);
                    else if (v is IList list && !(v is Array) && list.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(list.GetType());
                        foreach (var item in list) copy.Add(item is Object io && map.TryGetValue(io, out var m2) ? m2 : item);
                        f.SetValue(this, copy);
                    }
                    else if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object ao && map.TryGetValue(ao, out var m3)) copy.SetValue(m3, i);
                        f.SetValue(this, copy);
                    }
                }
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public bool CompareTag(string t) => owner.tag == t;
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled { get => enabledFlag; set { enabledFlag = value; if (value) Engine.AwakePending(owner); } }
        public bool isActiveAndEnabled => IsAlive && enabledFlag && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal override void ResetClone() { awoken = false; started = false; coroutines = new List<Coroutine>(); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine co) { if (co != null) co.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines) if (c.routine == routine) c.done = true; }
        public void Invoke(string method, float delay) { StartCoroutine(InvokeLater(method, delay)); }
        IEnumerator InvokeLater(string method, float delay)
        {
            yield return new WaitForSeconds(delay);
            Engine.Call(this, method);
        }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int lastStep;
        object waitingOn;
        float resumeGameTime;
        DateTime resumeClock;
        readonly Stack<IEnumerator> nested = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= resumeGameTime;
                case WaitForSecondsRealtime r: return DateTime.UtcNow >= resumeClock;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        // Runs the routine to its next yield; an exception is logged and ends it, as in Unity.
        internal void Step()
        {
            if (done) return;
            lastStep = Engine.FrameCount;
            waitingOn = null;
            try
            {
                while (true)
                {
                    IEnumerator current = nested.Count > 0 ? nested.Peek() : routine;
                    if (!current.MoveNext())
                    {
                        if (nested.Count > 0) { nested.Pop(); continue; }
                        done = true;
                        return;
                    }
                    object y = current.Current;
                    if (y is IEnumerator inner && y is not CustomYieldInstruction) { nested.Push(inner); continue; }
                    waitingOn = y;
                    if (y is WaitForSeconds w) resumeGameTime = Time.time + w.seconds;
                    else if (y is WaitForSecondsRealtime r) resumeClock = DateTime.UtcNow.AddSeconds(r.seconds);
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneCheck = () => true;
        public bool isDone => doneCheck();
        /// <summary>
        /// Progress jumps from 0 to 1 in this stub, unlike Unity's AsyncOperation, which reports
        /// intermediate values.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }
}
