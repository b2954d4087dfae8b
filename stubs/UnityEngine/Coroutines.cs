// Stand-in for the Unity engine's coroutines: Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation, and the scheduler that the frame
// loop (Engine.cs) drives. A coroutine runs to its first yield at once; `yield return null` (or
// any other object) resumes it on the next frame after Update; a nested IEnumerator runs as a
// coroutine of its own that the outer one waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int yieldFrame;
        internal double resumeTime;
        internal bool done;
        // The coroutine waiting for this one, resumed as soon as this one finishes.
        internal Coroutine waiter;

        internal Coroutine()
        {
        }
    }

    /// <summary>
    /// Neither this nor WaitForEndOfFrame derives from YieldInstruction as in Unity; the scheduler
    /// tells them apart by type alone.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// A plain abstract class here, recognized only by the type test in Ready. Unity's
    /// CustomYieldInstruction implements IEnumerator and reports keepWaiting through MoveNext.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// Only isDone exists here; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation
    {
        internal bool done;

        public bool isDone
        {
            get { return done; }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.go.liveActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object y = c.routine.Current;
                c.yieldFrame = Engine.frameCount;
                Coroutine wait = y as Coroutine;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                    wait = Start(c.owner, nested);
                if (wait != null)
                {
                    if (wait.done)
                        continue;
                    c.waitFor = wait;
                    if (wait.waiter == null)
                        wait.waiter = c;
                    return;
                }
                if (nested != null)
                    continue;
                c.waitFor = y;
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                    c.resumeTime = Engine.time + seconds.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            Coroutine w = c.waiter;
            c.waiter = null;
            if (w != null && !w.done && w.waitFor == c)
            {
                w.waitFor = null;
                Step(w);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.waitFor;
            if (w is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame || c.yieldFrame >= Engine.frameCount)
                return false;
            if (w is WaitForSeconds)
                return Engine.time >= c.resumeTime - 1e-6;
            if (w is Coroutine)
                return ((Coroutine)w).done;
            if (w is AsyncOperation)
                return ((AsyncOperation)w).done;
            CustomYieldInstruction custom = w as CustomYieldInstruction;
            if (custom != null)
            {
                try
                {
                    return !custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return false;
                }
            }
            return true;
        }

        // One pass of the scheduler: after Update (endOfFrame false) or at the end of the frame.
        internal static void Run(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || !Ready(c, endOfFrame))
                    continue;
                c.waitFor = null;
                Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine c in running)
            {
                if (ReferenceEquals(c.owner, owner) && (c == routine || (enumerator != null && c.routine == enumerator)))
                    c.done = true;
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running)
            {
                if (ReferenceEquals(c.owner, owner))
                    c.done = true;
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in running)
                c.done = true;
            running.Clear();
        }
    }
}
