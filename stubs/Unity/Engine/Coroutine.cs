// Stand-in for Unity's coroutines and async operations (YieldInstruction, CustomYieldInstruction, WaitForSeconds, Coroutine, AsyncOperation, ResourceRequest).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // A yield that holds the coroutine while keepWaiting is true.
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;   // UniTask reads this field by name.
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    // A running routine; the editor loop steps every running one once a frame.
    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        Func<bool> waitUntil;
        internal bool done;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.done) running.Add(coroutine);
            return coroutine;
        }

        internal static void StepAll()
        {
            foreach (var coroutine in running.ToArray()) coroutine.Step();
            running.RemoveAll(c => c.done);
        }

        void Step()
        {
            // Only a destroyed owner ends the routine here; Unity also stops it when the owner's
            // game object is deactivated.
            if (owner == null) { done = true; return; }
            if (waitUntil != null && !waitUntil()) return;
            waitUntil = null;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            switch (routine.Current)
            {
                case WaitForSeconds wait:
                    var until = Time.time + wait.m_Seconds;
                    waitUntil = () => Time.time >= until;
                    break;
                case CustomYieldInstruction custom:
                    waitUntil = () => !custom.keepWaiting;
                    break;
                case Coroutine inner:
                    waitUntil = () => inner.done;
                    break;
                case AsyncOperation operation:
                    waitUntil = () => operation.isDone;
                    break;
                case IEnumerator nested:
                    var child = Start(owner, nested);
                    waitUntil = () => child.done;
                    break;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly object gate = new object();
        Action<AsyncOperation> handlers;
        volatile bool done;

        public bool isDone => done;
        /// <summary>
        /// Jumps straight from 0 to 1, unlike Unity, which reports progress in between.
        /// </summary>
        public float progress => done ? 1f : 0f;

        // Called once the operation is done; a handler added after that runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (gate)
                {
                    if (!done) { handlers += value; return; }
                }
                value?.Invoke(this);
            }
            remove { lock (gate) handlers -= value; }
        }

        internal void Complete()
        {
            Action<AsyncOperation> toRun;
            lock (gate)
            {
                if (done) return;
                done = true;
                toRun = handlers;
                handlers = null;
            }
            if (toRun == null) return;
            foreach (Action<AsyncOperation> handler in toRun.GetInvocationList())
            {
                try { handler(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
