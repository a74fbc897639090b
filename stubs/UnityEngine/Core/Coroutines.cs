// Stands in for Unity's coroutines and yield instructions: null, WaitForSeconds (game time), WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, nested IEnumerator, Coroutine
// and AsyncOperation. Coroutines stop when their GameObject is deactivated or the behaviour is destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutines.Wait wait;
        internal float until;
        internal int frame;
        internal object target;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) Reset();
                return wait;
            }
        }
        public override void Reset() { until = -1f; }
    }

    /// <summary>An operation that finishes on a later frame; Engine ticks it once per frame until Tick returns true.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected set; }
        public float progress { get; protected set; }
        /// <summary>
        /// AsyncOperation itself never reads this flag. In Unity, a scene load with it set false
        /// holds at progress 0.9 and does not finish until it is set true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// This is a plain event: a handler added after the operation is done is never called.
        /// Unity calls a handler added that late right away.
        /// </summary>
        public event Action<AsyncOperation> completed;
        readonly Func<AsyncOperation, bool> step;

        public AsyncOperation() { Engine.operations.Add(this); }
        internal AsyncOperation(Func<AsyncOperation, bool> step) : this() { this.step = step; }
        internal void SetProgress(float p) => progress = p;

        /// <summary>Called once a frame until done; true when the operation has finished.</summary>
        protected virtual bool Poll() => step == null || step(this);
        internal bool Tick()
        {
            if (!isDone && Poll()) Complete();
            return isDone;
        }
        protected void Complete()
        {
            isDone = true;
            progress = 1f;
            try { completed?.Invoke(this); } catch (Exception e) { Engine.Report(e); }
        }
    }

    internal static class Coroutines
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Routine, Async }
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.go == null || !owner.go.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in running.ToArray())
                if (ReferenceEquals(c.owner, owner) && match(c)) Finish(c);
        }

        internal static void Clear() => running.Clear();

        static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            running.Remove(c);
            foreach (var w in running.ToArray())
                if (!w.done && w.wait == Wait.Routine && w.target == c) Step(w);
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Engine.Report(ex); Finish(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                c.frame = Time.frameCount;
                c.target = null;
                switch (y)
                {
                    case WaitForSeconds w: c.wait = Wait.Seconds; c.until = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: c.wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: c.wait = Wait.Fixed; return;
                    case Coroutine other: if (other.done) continue; c.wait = Wait.Routine; c.target = other; return;
                    case AsyncOperation op: if (op.isDone) continue; c.wait = Wait.Async; c.target = op; return;
                    case IEnumerator inner: c.stack.Push(inner); continue;
                    default: c.wait = Wait.Frame; return;   // null and anything else: the next frame
                }
            }
        }

        /// <summary>Resumes the coroutines whose wait of <paramref name="phase"/>'s kind is over.</summary>
        internal static void Resume(Wait phase)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (Object.IsNull(c.owner) || !c.owner.go.Live) { Finish(c); continue; }
                bool ready;
                switch (c.wait)
                {
                    case Wait.Frame: ready = phase == Wait.Frame && c.frame < Time.frameCount; break;
                    case Wait.Seconds: ready = phase == Wait.Frame && c.frame < Time.frameCount && Time.time >= c.until; break;
                    case Wait.Async: ready = phase == Wait.Frame && ((AsyncOperation)c.target).isDone; break;
                    case Wait.Routine: ready = ((Coroutine)c.target).done; break;
                    default: ready = c.wait == phase; break;
                }
                if (ready) Step(c);
            }
        }
    }
}
