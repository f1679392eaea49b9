// Stand-in for Unity's player loop, Time, Debug, coroutines and invokes (engine, not rebuilt): the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal int frame;
        internal bool done;
    }

    /// <summary>
    /// The host's clock. <see cref="Tick"/> lets time pass in frames of <see cref="FrameTime"/> seconds; each frame runs
    /// Start, Update, coroutines, invokes, LateUpdate and the deferred Destroy calls.
    /// </summary>
    public static class EngineLoop
    {
        public static float FrameTime = 0.1f;
        static readonly List<MonoBehaviour> live = [];
        static readonly List<Coroutine> routines = [];
        static readonly List<(MonoBehaviour b, string m, float at, float rate)> invokes = [];
        static readonly List<(Object o, float at)> doomed = [];
        static readonly Dictionary<(Type, string), MethodInfo> methods = [];

        /// <summary>Lets <paramref name="seconds"/> pass: as many frames as it takes (at least one).</summary>
        public static void Tick(float seconds)
        {
            do { float dt = Math.Min(FrameTime, Math.Max(seconds, 0f)); Frame(dt); seconds -= FrameTime; } while (seconds > 1e-4f);
        }

        /// <summary>One frame of <paramref name="dt"/> seconds.</summary>
        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt; Time.unscaledTime += dt;
            // This loop never calls FixedUpdate, unlike Unity, which runs it on its fixed timestep
            // alongside Start, Update and LateUpdate.
            foreach (var b in Running()) if (!b.started) { b.started = true; if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e); }
            foreach (var b in Running()) if (b.started) Call(b, "Update");
            foreach (var c in routines.ToList()) if (!c.done && Ready(c)) Step(c);
            foreach (var inv in invokes.ToList())
            {
                var (b, m, at, rate) = inv;
                int i = invokes.IndexOf(inv);
                if (i < 0 || at > Time.time || !b.go.activeInHierarchy) continue;
                if (rate < 0) invokes.RemoveAt(i); else invokes[i] = (b, m, at + Math.Max(rate, dt), rate);
                Call(b, m);
            }
            foreach (var b in Running()) if (b.started) Call(b, "LateUpdate");
            EndFrame();
        }

        /// <summary>End of the current frame: the deferred Destroy calls take effect.</summary>
        public static void EndFrame()
        {
            var due = doomed.Where(d => d.at <= Time.time).ToList();
            doomed.RemoveAll(due.Contains);
            foreach (var d in due) Object.DestroyImmediate(d.o);
        }

        static List<MonoBehaviour> Running() => live.Where(b => b.running && !b.dead).ToList();

        /// <summary>Calls a message method (Awake, Update, …) declared by the behaviour's class or its bases; errors are logged, as in Unity.</summary>
        internal static object Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (var t = b.GetType(); mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethod(name, Clone.All, null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            try { return mi?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Brings the behaviours under <paramref name="g"/> in line with its active state: Awake, OnEnable, OnDisable.</summary>
        internal static void Activate(GameObject g)
        {
            foreach (var o in g.Tree(true).ToList())
                foreach (var b in o.comps.OfType<MonoBehaviour>().ToList())
                {
                    if (!b.dead && o.activeInHierarchy && !b.awoke) { b.awoke = true; live.Add(b); Call(b, "Awake"); }
                    if (b.dead) continue;
                    bool act = o.activeInHierarchy, run = act && b.enabled;
                    if (!act) Stop(b, c => true);
                    if (run == b.running) continue;
                    b.running = run;
                    Call(b, run ? "OnEnable" : "OnDisable");
                }
        }

        internal static void Remove(MonoBehaviour b)
        {
            if (b.running) { b.running = false; Call(b, "OnDisable"); }
            if (b.awoke) Call(b, "OnDestroy");
            live.Remove(b);
            Stop(b, c => true);
            invokes.RemoveAll(i => i.b == b);
        }

        internal static void QueueDestroy(Object o, float t) => doomed.Add((o, Time.time + t));

        internal static void Schedule(MonoBehaviour b, string m, float t, float rate) => invokes.Add((b, m, Time.time + t, rate));
        internal static void Cancel(MonoBehaviour b, string m) => invokes.RemoveAll(i => i.b == b && i.m == m);

        internal static Coroutine Start(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{b.name}' is inactive!"); return null; }
            var c = new Coroutine { owner = b };
            c.stack.Push(routine);
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour b, Func<Coroutine, bool> which)
        {
            foreach (var c in routines.Where(c => c.owner == b && which(c)).ToList()) { c.done = true; routines.Remove(c); }
        }

        /// <summary>
        /// Any yielded value other than a Coroutine, such as a WaitForSeconds, resumes the routine
        /// on the next frame here, unlike Unity, which waits out the given seconds.
        /// </summary>
        static bool Ready(Coroutine c) => c.wait is Coroutine inner ? inner.done : Time.frameCount > c.frame;

        /// <summary>Runs the coroutine to its next wait (null: a frame; a Coroutine). Nested enumerators run inside it.</summary>
        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); break; }
                if (!more) { c.stack.Pop(); continue; }
                var w = top.Current;
                if (w is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = w; c.frame = Time.frameCount;
                return;
            }
            c.done = true;
            routines.Remove(c);
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => System.Console.Error.WriteLine($"[Error] {message}");
        /// <summary>
        /// Only the exception's type name and message are written to standard error, without the
        /// stack trace that Unity's log shows.
        /// </summary>
        public static void LogException(Exception exception) => System.Console.Error.WriteLine($"[Exception] {exception.GetType().Name}: {exception.Message}");
    }
}
