// Stands in for Unity's player loop. Engine.Frames(n, dt) runs frames (FixedUpdate, Update, coroutines, LateUpdate,
// end-of-frame work, destroys, scene loads) with no threads; MainScheduler/Run put the host's and the game's tasks on
// the frame loop; Reset clears everything between tests. Also the message dispatch (by reflection, cached per type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        /// <summary>Exceptions thrown by the game's messages and coroutines (logged and swallowed, as Unity does).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Raised at the start of each frame, and after the Update messages (for stand-ins that poll per frame).</summary>
        public static event Action FrameStarted, Updated;

        static readonly LoopScheduler scheduler = new LoopScheduler();
        public static TaskScheduler MainScheduler => scheduler;
        static readonly LoopContext context = new LoopContext();
        static Thread loopThread;
        internal static bool OnLoopThread => loopThread == Thread.CurrentThread;
        static float fixedAccumulator;

        /// <summary>Runs <paramref name="n"/> frames of <paramref name="dt"/> seconds each (unscaled; Time.timeScale scales game time).</summary>
        public static void Frames(int n, float dt = 1f / 60f) => OnLoop(() => { for (int i = 0; i < n; i++) Frame(dt); });
        /// <summary>Runs <paramref name="a"/> now, inline, under MainScheduler (as a button handler runs inside a frame).</summary>
        public static void Run(Action a) => OnLoop(a);

        static void OnLoop(Action a)
        {
            if (OnLoopThread && TaskScheduler.Current == scheduler) { a(); return; }
            var prevThread = loopThread; var prevContext = SynchronizationContext.Current;
            loopThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var task = new Task(a);
                task.RunSynchronously(scheduler);
                if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
            }
            finally { loopThread = prevThread; SynchronizationContext.SetSynchronizationContext(prevContext); }
        }

        static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            FrameStarted?.Invoke();
            RunStarts();
            if (Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator += Time.deltaTime;
                for (int steps = 0; fixedAccumulator >= Time.fixedDeltaTime && steps < 100; steps++)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    try { ForLive("FixedUpdate"); Coroutines.Resume(Coroutines.Wait.Fixed); }
                    finally { Time.inFixedStep = false; }
                }
                // Catch-up is capped at 100 fixed steps, with any remainder clamped to one step.
                // Unity instead caps a frame's deltaTime at Time.maximumDeltaTime, a third of a
                // second by default, which this stub's Time does not have.
                fixedAccumulator = Mathf.Min(fixedAccumulator, Time.fixedDeltaTime);
            }
            ForLive("Update");
            Updated?.Invoke();
            Coroutines.Resume(Coroutines.Wait.Frame);
            Drain();
            ForLive("LateUpdate");
            foreach (var op in operations.ToArray()) if (op.Tick()) operations.Remove(op);
            Coroutines.Resume(Coroutines.Wait.EndOfFrame);
            // Queued destroys run here, after the end-of-frame coroutines. Unity carries them out
            // after the Update loop and before rendering, so a WaitForEndOfFrame coroutine there
            // already sees the object gone.
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            SceneManager.RunPendingLoads();
            Drain();
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(b => !b.started && b.isEnabled && !b.destroyed && b.go.Live).ToArray();
                if (pending.Length == 0) return;
                foreach (var b in pending)
                {
                    if (b.started || !b.isEnabled || b.destroyed || !b.go.Live) continue;
                    b.started = true;
                    var m = FindMethod(b.GetType(), "Start", 0);
                    if (m == null) continue;
                    var result = Call(b, m, null);
                    if (result is System.Collections.IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
        }

        static void ForLive(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.started || !b.isEnabled || b.destroyed || !b.go.Live) continue;
                var m = FindMethod(b.GetType(), message, 0);
                if (m != null) Call(b, m, null);
            }
        }

        static void Drain()
        {
            for (int i = 0; i < 100000 && scheduler.RunOne(); i++) { }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The most derived method named <paramref name="name"/> with <paramref name="parameters"/> parameters, any access level.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, parameters), out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && t != typeof(Behaviour) && t != typeof(Object) && m == null; t = t.BaseType)
                    m = t.GetMethods(Any).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
                return methods[(type, name, parameters)] = m;
            }
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (!OnLoopThread) { object r = null; Run(() => r = Call(target, m, args)); return r; }
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Calls <paramref name="message"/> on <paramref name="target"/> if its type defines it; true when it did.</summary>
        internal static bool SendMessage(object target, string message, object arg = null, bool allowArg = false)
        {
            var m = allowArg && arg != null ? FindMethod(target.GetType(), message, 1) : null;
            if (m != null) { Call(target, m, new[] { arg }); return true; }
            m = FindMethod(target.GetType(), message, 0);
            if (m == null && allowArg) m = FindMethod(target.GetType(), message, 1);
            if (m == null) return false;
            Call(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        /// <summary>Awake (once) and OnEnable (when enabled) for a behaviour whose GameObject is live.</summary>
        internal static void Awaken(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; SendMessage(b, "Awake"); }
            if (b.isEnabled && !b.onEnabled && !b.destroyed && b.go.Live) { b.onEnabled = true; SendMessage(b, "OnEnable"); }
        }
        internal static void Disable(Behaviour b)
        {
            if (!b.onEnabled) return;
            b.onEnabled = false;
            SendMessage(b, "OnDisable");
        }

        static IEnumerable<GameObject> ActiveSubtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.tf.children.ToArray())
                if (c.go.active) foreach (var g in ActiveSubtree(c.go)) yield return g;
        }

        internal static void Activate(GameObject go) { if (go.Live) ActivationChanged(go, true); }

        /// <summary>The subtree of <paramref name="go"/> became active (Awake/OnEnable) or inactive (OnDisable, coroutines stopped).</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var g in ActiveSubtree(go).ToArray())
                foreach (var c in g.comps.ToArray())
                {
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (nowActive) { if (g.Live) Awaken(b); }
                    else { Disable(b); if (b is MonoBehaviour mb) Coroutines.Stop(mb, x => true); }
                }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var g in Descendants(go).ToArray())
                        foreach (var c in g.comps.ToArray()) if (c is Behaviour bh) Disable(bh);
                    foreach (var g in Descendants(go).Reverse().ToArray())
                        foreach (var c in g.comps.ToArray()) DestroyComponent(c, false);
                    go.tf.parentT?.children.Remove(go.tf);
                    foreach (var g in Descendants(go).ToArray()) { g.destroyed = true; objects.Remove(g); }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b) Disable(b);
                    DestroyComponent(c, true);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }
        static IEnumerable<GameObject> Descendants(GameObject go)
        {
            yield return go;
            foreach (var c in go.tf.children.ToArray()) foreach (var g in Descendants(c.go)) yield return g;
        }
        static void DestroyComponent(Component c, bool remove)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b is MonoBehaviour mb) Coroutines.Stop(mb, x => true);
                if (b.awoken) SendMessage(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
            if (remove) c.go.comps.Remove(c);
        }

        /// <summary>The live (in a scene, active) GameObjects or components of <paramref name="type"/>, in creation order.</summary>
        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (var g in objects.ToArray())
            {
                if (!g.Live) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- reset between tests ----

        /// <summary>Destroys every object and clears scenes, coroutines, queued work, time and the stand-ins' caches.</summary>
        public static void Reset()
        {
            Run(() =>
            {
                foreach (var g in objects.Where(g => g.tf.parentT == null).ToArray()) DestroyNow(g);
            });
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); operations.Clear();
            Coroutines.Clear();
            scheduler.Clear();
            fixedAccumulator = 0f;
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            Exceptions.Clear();
            StandIns.Reset();
        }

        sealed class LoopScheduler : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => OnLoopThread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
            internal bool RunOne()
            {
                Task t;
                lock (queue) { if (queue.Count == 0) return false; t = queue.Dequeue(); }
                TryExecuteTask(t);
                return true;
            }
            internal void Clear() { lock (queue) queue.Clear(); }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
                => Task.Factory.StartNew(() => d(state), CancellationToken.None, TaskCreationOptions.None, scheduler);
            /// <summary>
            /// Runs the callback inline on whatever thread calls it. Unity's context does this only
            /// on the main thread; from another thread it queues the callback and blocks until the
            /// main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        static float scale = 1f;
        internal static bool inFixedStep;
        static float scaledDelta, scaledTime;

        /// <summary>
        /// Inside a fixed step this stub still gives the frame's scaled time. Unity gives
        /// Time.fixedTime when read from FixedUpdate.
        /// </summary>
        public static float time => scaledTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advanced by each frame's dt in BeginFrame rather than read from a clock, unlike Unity,
        /// where it is wall-clock time. Realtime waits therefore end by frames run, not by time
        /// passed.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get => scale;
            set { if (value < 0f) throw new ArgumentException("Time.timeScale can't be negative"); scale = value; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            scaledDelta = dt * scale;
            scaledTime += scaledDelta;
        }
        internal static void Reset()
        {
            scale = 1f; fixedDeltaTime = 0.02f; inFixedStep = false;
            scaledDelta = scaledTime = 0f;
            unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }
}
