// Stand-in for the Unity engine (UnityEngine): the player loop. The host (example/ or a test)
// registers a builder per scene, loads the first one and calls Frame(); each frame builds the
// scenes asked for, runs Start and Update, steps coroutines and tweens, then destroys what was
// destroyed. Game time advances a fixed 1/60 s a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<string> loadQueue = new List<string>();
        static readonly List<string> unloadQueue = new List<string>();
        internal static readonly List<Scene> loadedScenes = new List<Scene>();
        static Scene? building;
        static int sceneHandles;
        public static int FrameCount { get; private set; }
        public const float FrameTime = 1f / 60f;

        /// <summary>What the scene builder makes is part of that scene; Awake runs once it is built.</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Everything back to a fresh start: all objects destroyed, no scene loaded, time 0.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            loadQueue.Clear();
            unloadQueue.Clear();
            loadedScenes.Clear();
            builders.Clear();
            SceneManager.ClearEvents();
            DG.Tweening.DOTween.KillAll();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            FrameCount = 0;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            foreach (var name in unloadQueue.ToList()) { unloadQueue.Remove(name); UnloadNow(name); }
            foreach (var name in loadQueue.ToList()) { loadQueue.Remove(name); BuildScene(name); }
            Input.BeginFrame();

            var snapshot = behaviours.ToList();
            foreach (var b in snapshot)
                if (b.awoken && !b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            // Unity follows the Update pass with a LateUpdate pass on every behaviour. This loop
            // has no such pass, so LateUpdate is not called from here.
            foreach (var b in snapshot)
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var b in behaviours.ToList())
            {
                if (!b.IsAlive || !b.gameObject.activeInHierarchy) { b.coroutines.Clear(); continue; }
                foreach (var co in b.coroutines.ToList())
                    if (co.lastStep != FrameCount && co.Ready()) co.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            DG.Tweening.DOTween.Tick(Time.deltaTime);
            FlushDestroyed();
            Input.EndFrame();
        }

        // ---- objects ----
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(o => o.IsAlive);
        internal static IEnumerable<Component> AllComponents() => objects.Where(o => o.IsAlive).SelectMany(o => o.components.Where(c => c.IsAlive));
        /// <summary>Every live object, for a host that lists what is on screen.</summary>
        public static IReadOnlyList<GameObject> Objects => objects.Where(o => o.IsAlive).ToList();

        internal static Scene SceneForNewObject() => building ?? (loadedScenes.Count > 0 ? loadedScenes[0] : default);

        internal static void RegisterRoot(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) if (!objects.Contains(t.gameObject)) objects.Add(t.gameObject);
        }

        internal static void Reparented(GameObject go)
        {
            var root = go.transform.root.gameObject;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.scene = root.scene;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Add(b);
                if (building == null && b.gameObject.activeInHierarchy) Awake(b);
            }
        }

        static void Awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void AwakePending(GameObject go)
        {
            if (building != null || !go.activeInHierarchy) return;
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>()) if (!b.awoken) Awake(b);
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.parentTransform?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b.awoken) Call(b, "OnDestroy");
                b.coroutines.Clear();
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // Private methods are found by name, as Unity does; an exception is logged and the frame goes on.
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static void Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (Type t = b.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            // The return value is dropped, so an IEnumerator Start only builds its iterator and
            // none of its body runs. Unity runs such a Start as a coroutine.
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // ---- scenes ----
        internal static void RequestLoad(string name) { if (!builders.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded"); loadQueue.Add(name); }
        internal static bool RequestUnload(string name)
        {
            if (!loadedScenes.Any(s => s.name == name)) return false;
            unloadQueue.Add(name);
            return true;
        }
        internal static bool IsQueued(string name) => loadQueue.Contains(name) || unloadQueue.Contains(name);

        static void BuildScene(string name)
        {
            var scene = new Scene(name, ++sceneHandles);
            loadedScenes.Add(scene);
            building = scene;
            try { builders[name](); }
            finally { building = null; }
            foreach (var b in behaviours.ToList())
                if (!b.awoken && b.IsAlive && b.gameObject.scene.handle == scene.handle && b.gameObject.activeInHierarchy) Awake(b);
            SceneManager.RaiseLoaded(scene);
        }

        static void UnloadNow(string name)
        {
            var scene = loadedScenes.FirstOrDefault(s => s.name == name);
            if (scene.handle == 0) return;
            loadedScenes.Remove(scene);
            foreach (var go in objects.ToList())
                if (go.IsAlive && go.transform.parent == null && go.scene.handle == scene.handle) DestroyNow(go);
            SceneManager.RaiseUnloaded(scene);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => Engine.FrameCount;
        internal static void Advance() { deltaTime = Engine.FrameTime * timeScale; time += deltaTime; }
        internal static void Reset() { time = 0; deltaTime = 0; timeScale = 1f; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int handle) { this.name = name; this.handle = handle; }
        public string name { get; }
        public int handle { get; }
    }

    public static class SceneManager
    {
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void ClearEvents() { sceneUnloaded = null; sceneLoaded = null; }
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        /// <summary>
        /// The mode is always reported as Additive, even for a scene loaded with Single. Unity
        /// passes the mode the load was asked with.
        /// </summary>
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Additive);


        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Engine.loadedScenes.ToList()) Engine.RequestUnload(s.name);
            // A name with no registered builder throws ArgumentException here. Unity does not
            // throw; it logs an error that the scene couldn't be loaded.
            Engine.RequestLoad(name);
        }
        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            LoadScene(name, mode);
            return new AsyncOperation { doneCheck = () => !Engine.IsQueued(name) };
        }
        public static AsyncOperation UnloadSceneAsync(string name)
        {
            // Any loaded scene can be unloaded here, including the last one. Unity refuses to
            // unload the last loaded scene and logs an error.
            if (!Engine.RequestUnload(name)) return null;
            return new AsyncOperation { doneCheck = () => !Engine.IsQueued(name) };
        }
    }
}
