// Stand-in for the Unity engine (no engine runs here): objects, components and their lifecycle,
// frames and coroutines, as the game's scripts and the example host use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Unity's overloaded == makes a destroyed object compare equal to null; this stub has no such
    /// operator, so a destroyed object stays non-null and only its destroyed flag shows it.
    /// </summary>
    public class Object {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            // Only blank GameObjects (icons) are instantiated: a new one with the same name.
            if (original is GameObject go) {
                // Unity copies the object with its components and children; this stub makes an
                // empty, active GameObject with only a Transform, and throws for anything but a
                // GameObject.
                var copy = new GameObject(go.name + "(Clone)");
                copy.scene = parent.gameObject.scene;
                copy.transform.SetParent(parent);
                copy.SetActive(true);
                return copy as T;
            }
            throw new NotSupportedException("Instantiate of " + typeof(T).Name);
        }

        public static void Destroy(Object obj) {
            // Unity destroys at the end of the frame; here a GameObject goes at once, and a
            // component is only flagged, staying in its object's list with no OnDisable or
            // OnDestroy call.
            if (obj is GameObject go) { go.DestroyNow(); } else if (obj != null) { obj.destroyed = true; }
        }
    }

    public class ScriptableObject : Object {
        /// <summary>Creates an asset: its fields are set by init, then OnEnable runs, as when Unity loads it.</summary>
        public static T CreateInstance<T>(Action<T> init = null) where T : ScriptableObject, new() {
            T asset = new T();
            asset.name = typeof(T).Name;
            init?.Invoke(asset);
            Engine.Call(asset, "OnEnable");
            return asset;
        }
    }

    public class GameObject : Object {
        public Transform transform;
        internal readonly List<Component> components = new List<Component>();
        public Scene scene;
        public bool activeSelf { get; private set; }
        internal bool awakened;

        /// <summary>Built inactive by default so a host can set fields before SetActive(true).</summary>
        public GameObject(string name = "GameObject", bool active = false) {
            this.name = name;
            scene = SceneManager.building;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
            if (active) { SetActive(true); }
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        void Attach(Component c) {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new() {
            T c = new T();
            if (c is RectTransform rect) {
                components.Remove(transform);
                rect.parent = transform.parent;
                transform = rect;
            }
            Attach(c);
            if (activeInHierarchy) { Engine.Activate(c); }
            return c;
        }

        public T GetComponent<T>() where T : class {
            foreach (var c in components) { if (c is T t) { return t; } }
            return null;
        }

        public void SetActive(bool value) {
            if (value == activeSelf) { return; }
            activeSelf = value;
            // Only this object's own components get OnEnable or OnDisable here; Unity also sends
            // them to the behaviours of children whose activeInHierarchy changes.
            foreach (var c in components.ToArray()) {
                if (value) { Engine.Activate(c); } else { Engine.Deactivate(c); }
            }
        }

        internal void DestroyNow() {
            if (destroyed) { return; }
            SetActive(false);
            destroyed = true;
            foreach (var c in components) {
                if (c is Behaviour b && b.awakened) { Engine.Call(b, "OnDestroy"); }
                c.destroyed = true;
            }
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component {
        bool isEnabled = true;
        internal bool awakened, started, onEnabled;

        public bool enabled {
            get => isEnabled;
            set {
                if (isEnabled == value) { return; }
                isEnabled = value;
                if (awakened && gameObject.activeInHierarchy) {
                    if (value) { Engine.Enable(this); } else { Engine.Disable(this); }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() {
            foreach (var co in Engine.coroutines) { if (co.owner == this) { co.done = true; } }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int waitFrame = -1;
        float waitUntil;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => !done && Time.frameCount > waitFrame && Time.time >= waitUntil && (waitFor == null || waitFor.done);

        /// <summary>Runs the routine until its next yield; a yielded IEnumerator runs nested at once.</summary>
        internal void Step() {
            waitFor = null;
            waitUntil = 0;
            while (stack.Count > 0) {
                if (owner.destroyed) { done = true; return; }
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitFrame = Time.frameCount;
                if (current is WaitForSeconds wait) { waitUntil = Time.time + wait.seconds; }
                else if (current is Coroutine other) { waitFor = other; }
                return;
            }
            done = true;
        }
    }

    /// <summary>The host's side of the engine: runs frames and quits.</summary>
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static object Call(object target, string method) {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(method, FLAGS | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) {
                    try { return m.Invoke(target, null); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException); return null; }
                }
            }
            return null;
        }

        internal static void Activate(Component c) {
            if (!(c is Behaviour b)) { return; }
            if (!b.awakened) { b.awakened = true; Call(b, "Awake"); }
            if (b.enabled && c.gameObject.activeInHierarchy) { Enable(b); }
        }

        internal static void Deactivate(Component c) {
            if (c is Behaviour b && b.awakened && b.enabled) { Disable(b); }
        }

        internal static void Enable(Behaviour b) {
            if (b.onEnabled) { return; }
            b.onEnabled = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b) {
            if (!b.onEnabled) { return; }
            b.onEnabled = false;
            Call(b, "OnDisable");
        }

        /// <summary>Live components of a type, in creation order.</summary>
        public static IEnumerable<T> Live<T>() where T : Component {
            foreach (var go in objects.ToArray()) {
                if (!go.activeInHierarchy) { continue; }
                foreach (var c in go.components) { if (c is T t) { yield return t; } }
            }
        }

        /// <summary>One frame: Start for new behaviours, Update, coroutines, then scene loads.</summary>
        public static void RunFrame(float deltaTime) {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var map in Live<Tilemaps.Tilemap>()) { map.DrawPending(); }
            foreach (var b in Live<MonoBehaviour>()) {
                if (b.enabled && !b.started && !b.destroyed) {
                    b.started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator routine) { b.StartCoroutine(routine); }
                }
            }
            foreach (var b in Live<MonoBehaviour>()) {
                if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy) { Call(b, "Update"); }
            }
            foreach (var co in coroutines.ToArray()) {
                // Only destruction stops a coroutine here; Unity also stops an object's coroutines
                // when its GameObject is deactivated.
                if (co.owner.destroyed) { co.done = true; }
                if (co.Ready) { co.Step(); }
            }
            coroutines.RemoveAll(co => co.done);
            Input.EndFrame();
            SceneManager.ApplyLoads();
        }

        /// <summary>Quits as Unity does: OnApplicationQuit on every live behaviour.</summary>
        public static void Quit() {
            foreach (var b in Live<MonoBehaviour>()) { Call(b, "OnApplicationQuit"); }
        }
    }

    public static class Time {
        public static float deltaTime;
        public static float time;
        public static int frameCount;
    }

    public static class Application {
        public static bool isPlaying = true;
        public static bool isFocused = true;
        /// <summary>Set by Quit; the host reads it and stops.</summary>
        public static bool quitRequested;
        public static void Quit() { quitRequested = true; }
    }

    public static class Debug {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("ERROR: " + message); }
    }
}
