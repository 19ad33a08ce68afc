// Stand-in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation. Coroutines are resumed by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Waits the given scaled seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Resumes after the frame's LateUpdate and OnGUI.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A yieldable whose coroutine waits while keepWaiting is true (WWW builds on it).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>A scene load started by SceneManager.LoadSceneAsync; done when the scene is in.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>While false the load stops at progress 0.9 and the scene is not switched.</summary>
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() { isDone = true; progress = 1f; }
    }

    /// <summary>A running coroutine: an IEnumerator stepped by the frame loop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        // what it waits for
        int readyFrame;
        float readyTime = -1f;
        int yieldFrame;
        bool endOfFrame;
        Func<bool> until;
        Coroutine waiter;   // the coroutine waiting for this one to end

        internal static Coroutine Begin(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            owner.coroutines.Add(co);
            running.Add(co);
            co.Advance();
            return co;
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        void Advance()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Engine.Report(e); more = false; }
            if (done) return;
            if (more) { Wait(routine.Current); return; }
            Stop();
            // as in Unity, a coroutine waiting for this one goes on in the same frame
            if (waiter != null && !waiter.done && !waiter.owner.destroyed && waiter.until != null && waiter.until()) waiter.Advance();
        }

        void Wait(object y)
        {
            readyTime = -1f; endOfFrame = false; until = null;
            yieldFrame = Time.frameCount;
            readyFrame = Time.frameCount + 1;
            switch (y)
            {
                case WaitForSeconds w: readyTime = Time.time + w.seconds; break;
                case WaitForEndOfFrame _: endOfFrame = true; readyFrame = Engine.inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; break;
                case Coroutine c: until = () => c.done; c.waiter = this; break;
                case AsyncOperation op: until = () => op.isDone; break;
                case IEnumerator e:
                    var child = Begin(owner, e);
                    until = () => child.done;
                    child.waiter = this;
                    break;
            }
        }

        bool Ready(bool endOfFramePhase)
        {
            if (endOfFrame != endOfFramePhase) return false;
            if (until != null) return until();
            if (readyTime >= 0f) return Time.frameCount > yieldFrame && Time.time >= readyTime;
            return Time.frameCount >= readyFrame;
        }

        /// <summary>Resumes every coroutine whose wait is over (one pass; new yields wait for later).</summary>
        internal static void RunAll(bool endOfFramePhase)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.Stop(); continue; }
                if (co.Ready(endOfFramePhase)) co.Advance();
            }
            running.RemoveAll(c => c.done);
        }
    }
}
