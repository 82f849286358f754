// Stand-in for the Unity engine (no rendering): Coroutine, a running IEnumerator of a MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A coroutine started by MonoBehaviour.StartCoroutine. Yielding null waits a frame,
    /// WaitForSeconds waits scaled time, WaitForFixedUpdate waits for the next fixed step, a nested
    /// IEnumerator runs at once as part of this coroutine, and a Coroutine is waited on until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum WaitKind { NextFrame, Seconds, FixedStep, Coroutine }

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> waiters = new List<Coroutine>();

        private WaitKind waitKind;
        private int waitFrame;
        private double waitUntil;
        private long waitFixedStep;
        private bool advancing;

        internal bool running = true;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Called by the frame's coroutine phase: resumes if a frame or timed wait is over.</summary>
        internal void ResumeForFrame()
        {
            if (!running || advancing || waitFrame >= World.frameCount)
                return;
            if (waitKind == WaitKind.NextFrame || (waitKind == WaitKind.Seconds && Time.CurrentTime >= waitUntil))
                Advance();
        }

        /// <summary>Called after each fixed step: resumes a WaitForFixedUpdate yielded before this step.</summary>
        internal void ResumeForFixedStep()
        {
            if (!running || advancing || waitKind != WaitKind.FixedStep || waitFixedStep >= World.fixedStepCount)
                return;
            Advance();
        }

        internal void Stop()
        {
            if (!running)
                return;
            running = false;
            owner.coroutines.Remove(this);
        }

        /// <summary>Runs the coroutine until its next wait (or its end).</summary>
        internal void Advance()
        {
            advancing = true;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Messages.LogException(e);
                        Finish();
                        return;
                    }

                    if (!running)
                        return;

                    if (!moved)
                    {
                        stack.Pop();
                        continue;
                    }

                    object yielded = top.Current;
                    IEnumerator nested = yielded as IEnumerator;
                    if (nested != null)
                    {
                        stack.Push(nested);
                        continue;
                    }

                    Coroutine other = yielded as Coroutine;
                    if (other != null)
                    {
                        if (!other.running)
                            continue;
                        waitKind = WaitKind.Coroutine;
                        other.waiters.Add(this);
                        return;
                    }

                    waitFrame = World.frameCount;
                    WaitForSeconds seconds = yielded as WaitForSeconds;
                    if (seconds != null)
                    {
                        waitKind = WaitKind.Seconds;
                        waitUntil = Time.CurrentTime + seconds.seconds;
                        return;
                    }

                    if (yielded is WaitForFixedUpdate)
                    {
                        waitKind = WaitKind.FixedStep;
                        waitFixedStep = World.fixedStepCount;
                        return;
                    }

                    waitKind = WaitKind.NextFrame;
                    return;
                }

                Finish();
            }
            finally
            {
                advancing = false;
            }
        }

        private void Finish()
        {
            Stop();
            Coroutine[] resumed = waiters.ToArray();
            waiters.Clear();
            for (int i = 0; i < resumed.Length; i++)
            {
                if (resumed[i].running && resumed[i].waitKind == WaitKind.Coroutine)
                    resumed[i].Advance();
            }
        }
    }
}
