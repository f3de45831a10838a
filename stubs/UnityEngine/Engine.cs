// Stand-in for Unity's player loop: the scene's objects, the frame (Start, Update, coroutines,
// Destroy, scene load), the builders that make each scene, and where the engine prints.
// The console player (player/) and the tests call Frame; scripts never see this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly object sync = new object();
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static string pendingScene;
        static KeyCode pendingKey = KeyCode.None;
        internal static KeyCode keyDown = KeyCode.None;
        internal static int frameCount;

        /// <summary>Where Debug.Log, print and the engine's messages go.</summary>
        public static TextWriter Output = Console.Out;
        public static bool QuitRequested;
        public static string ActiveScene = "";

        public static void Log(string line) { lock (sync) Output.WriteLine(line); }

        public static void RegisterScene(string name, Action build) { builders[name] = build; }
        public static void PressKey(KeyCode key) { pendingKey = key; }

        /// <summary>Destroys every object, kept ones too, and forgets the state of the last run.</summary>
        public static void Reset()
        {
            lock (sync) { roots.Clear(); coroutines.Clear(); toDestroy.Clear(); }
            pendingScene = null; QuitRequested = false; ActiveScene = "";
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Loads a scene at once: what LoadScene does at the end of a frame.</summary>
        public static void LoadNow(string name)
        {
            pendingScene = null;
            foreach (var go in Roots().Where(g => !g.keep)) DestroyNow(go);
            ActiveScene = name;
            Log("[scene] " + name);
            var before = new HashSet<GameObject>(Roots());
            Action build;
            if (!builders.TryGetValue(name, out build)) { Log("[scene] no scene named " + name); return; }
            building = true;
            try { build(); } finally { building = false; }
            foreach (var go in Roots().Where(g => !before.Contains(g))) HierarchyChanged(go, false);
        }

        static bool building;

        public static IEnumerable<GameObject> Roots() { lock (sync) return roots.ToList(); }
        internal static IEnumerable<GameObject> AllObjects() { return Roots().SelectMany(r => r.SelfAndDescendants()).ToList(); }
        internal static void AddRoot(GameObject go) { lock (sync) if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { lock (sync) roots.Remove(go); }
        internal static bool IsRoot(GameObject go) { lock (sync) return roots.Contains(go); }

        /// <summary>Runs one frame: Start, Update, coroutines, then Destroy and a pending scene load.</summary>
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            if (frameCount == 0) Time.deltaTime = 0.02f;
            lastFrame = now;
            Time.time = (float)now;
            frameCount++;
            keyDown = pendingKey;
            pendingKey = KeyCode.None;

            var behaviours = Behaviours();
            foreach (var mb in behaviours)
                if (Running(mb) && !mb.started) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours)
                if (Running(mb) && mb.started) Call(mb, "Update");
            StepCoroutines();
            List<Object> doomed;
            lock (sync) { doomed = toDestroy.ToList(); toDestroy.Clear(); }
            foreach (var o in doomed) DestroyNow(o);
            if (pendingScene != null) LoadNow(pendingScene);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return AllObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        static bool Running(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        internal static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || building || mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && mb.gameObject.activeInHierarchy) { mb.onEnabled = true; Call(mb, "OnEnable"); }
        }

        internal static void Deactivate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || !mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, "OnDisable");
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive || building) return;
            foreach (var o in go.SelfAndDescendants().ToList())
                foreach (var c in o.components.ToList())
                    if (isActive && o.activeInHierarchy) Activate(c);
                    else if (!isActive) Deactivate(c);
        }

        internal static void MarkForDestroy(Object o) { lock (sync) toDestroy.Add(o); }

        /// <summary>
        /// No OnDestroy message is sent here: a destroyed component gets at most OnDisable before
        /// it is marked destroyed, unlike Unity, which calls OnDestroy on each destroyed
        /// MonoBehaviour.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go == null)
            {
                Deactivate(o as Component);
                o.destroyed = true;
                return;
            }
            foreach (var d in go.SelfAndDescendants().ToList())
                foreach (var c in d.components) Deactivate(c);
            foreach (var d in go.SelfAndDescendants().ToList())
            {
                d.destroyed = true;
                foreach (var c in d.components) c.destroyed = true;
            }
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            RemoveRoot(go);
        }

        static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        /// <summary>
        /// Only a method with no parameters is found, and whatever it returns is dropped, so an
        /// IEnumerator Start runs none of its body here, whereas Unity runs it as a coroutine.
        /// </summary>
        static void Call(MonoBehaviour mb, string name)
        {
            var key = Tuple.Create(mb.GetType(), name);
            MethodInfo m;
            lock (methods)
                if (!methods.TryGetValue(key, out m))
                {
                    for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    methods[key] = m;
                }
            if (m != null) Guard(() => m.Invoke(mb, null));
        }

        /// <summary>Runs a script's code; an exception is printed and the frames go on, as in Unity.</summary>
        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Log(e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n')[0].Trim());
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            lock (sync) coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            lock (sync) foreach (var co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
        }

        static void StepCoroutines()
        {
            List<Coroutine> list;
            lock (sync) { coroutines.RemoveAll(c => c.done); list = coroutines.ToList(); }
            foreach (var co in list)
            {
                if (co.done || co.lastFrame == frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.resumeAt > Time.time) continue;
                Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = frameCount;
            co.resumeAt = 0;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved = false;
                Guard(() => moved = top.MoveNext());
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                // Only WaitForSeconds delays a coroutine here; any other yielded value, a
                // Coroutine included, resumes on the next frame, whereas Unity waits for a yielded
                // Coroutine to finish.
                if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }
}
