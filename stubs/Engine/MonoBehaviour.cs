// Stand-in for Unity's MonoBehaviour, coroutines and yield instructions (WaitForSeconds, WaitForEndOfFrame,
// Coroutine, AsyncOperation, CustomYieldInstruction) and Invoke timers, run by PlayerLoop.Tick.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Scheduler.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.ForValue(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)Messages.Call(this, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return routine == null ? null : Scheduler.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Scheduler.running)
                if (ReferenceEquals(c.owner, this)) c.done = true;
        }

        public void Invoke(string methodName, float time) =>
            Scheduler.invokes.Add(new Scheduler.Invocation { owner = this, methodName = methodName, at = Time.time + time, frame = PlayerLoop.frame });

        public void CancelInvoke() => Scheduler.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));

        public void CancelInvoke(string methodName) =>
            Scheduler.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.methodName == methodName);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    internal static class Scheduler
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal float at;
            internal int frame;
        }

        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!Object.Alive(owner) || owner.dying || routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until its next wait; a yielded IEnumerator (also a CustomYieldInstruction) runs nested.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.frame = PlayerLoop.frame;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static bool Stopped(Coroutine c)
        {
            if (!c.done && (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy)) c.done = true;
            return c.done;
        }

        // Coroutines whose wait is over, then the Invoke timers that are due.
        internal static void Resume()
        {
            foreach (var c in running.ToArray())
            {
                if (Stopped(c) || c.frame >= PlayerLoop.frame) continue;
                bool ready;
                switch (c.wait)
                {
                    case WaitForEndOfFrame _: ready = false; break;
                    case WaitForSeconds _: ready = Time.time >= c.until; break;
                    case Coroutine k: ready = k.done; break;
                    case AsyncOperation a: ready = a.isDone; break;
                    default: ready = true; break;
                }
                if (ready) Step(c);
            }
            running.RemoveAll(c => c.done);

            foreach (var i in invokes.ToArray())
            {
                if (i.frame >= PlayerLoop.frame || Time.time < i.at || !invokes.Remove(i)) continue;
                if (!Object.Alive(i.owner)) continue;
                var m = Messages.Find(i.owner.GetType(), i.methodName, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
                else Messages.Call(i.owner, m);
            }
        }

        internal static void EndOfFrame()
        {
            foreach (var c in running.ToArray())
                if (!Stopped(c) && c.wait is WaitForEndOfFrame) Step(c);
            running.RemoveAll(c => c.done);
        }

        internal static void Reset()
        {
            foreach (var c in running) c.done = true;
            running.Clear();
            invokes.Clear();
        }
    }
}
