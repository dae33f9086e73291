// Stand-in for Unity's player loop and Time: the host calls PlayerLoop.Tick(deltaTime) once per frame, which
// loads a pending scene, calls Start, Update, resumes coroutines and Invoke timers, LateUpdate, OnGUI, the
// end-of-frame coroutines and then the deferred destroys.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static int frame;
        static List<Action> nextFrame = new List<Action>();

        public static event Action<float> Frame;
        public static event Action EndOfFrame;

        public static void NextFrame(Action a) => nextFrame.Add(a);

        public static void Tick(float deltaTime)
        {
            frame++;
            // deltaTime is the host's value as given: no Time.timeScale and no cap at
            // Time.maximumDeltaTime, both of which Unity applies.
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;

            SceneManager.LoadPending();

            var callbacks = nextFrame;
            nextFrame = new List<Action>();
            foreach (var a in callbacks) Safe(a);

            foreach (var c in Behaviours())
                if (!c.started && c.onEnableSent)
                {
                    c.started = true;
                    var start = Messages.Of(c.GetType()).Start;
                    var result = Messages.Call(c, start);
                    if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb)
                        Scheduler.Start(mb, routine, "Start");
                }

            // There is no FixedUpdate step in this loop, whereas Unity calls FixedUpdate on its
            // fixed timestep before Update.
            Call(m => m.Update);
            Scheduler.Resume();
            if (Frame != null)
                foreach (Action<float> h in Frame.GetInvocationList()) Safe(() => h(deltaTime));
            Call(m => m.LateUpdate);
            Call(m => m.OnGUI);
            Scheduler.EndOfFrame();
            if (EndOfFrame != null)
                foreach (Action h in EndOfFrame.GetInvocationList()) Safe(h);
            Object.DestroyDue();
        }

        // As in Unity, an exception in a callback is logged and the frame goes on.
        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogError(e.ToString()); }
        }

        static void Call(Func<Messages.Set, System.Reflection.MethodInfo> message)
        {
            foreach (var c in Behaviours())
                if (c.started && c.onEnableSent && Object.Alive(c) && !c.dying)
                    Messages.Call(c, message(Messages.Of(c.GetType())));
        }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var g in World.all.ToArray())
                if (Object.Alive(g) && g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is Behaviour b && Object.Alive(b)) list.Add(b);
            return list;
        }

        // Creates objects as a scene load does: Awake and OnEnable of the components made in build run after it.
        public static void Build(Action build)
        {
            World.BeginBuild();
            try { build(); }
            finally { World.EndBuild(); }
        }

        public static void ApplicationQuit() => World.Send("OnApplicationQuit", null);

        public static void Reset()
        {
            World.ResetBuild();
            foreach (var g in World.all.ToArray())
                if (g.transform.parentT is null) Object.DestroyNow(g);
            foreach (var g in World.all.ToArray()) Object.DestroyNow(g);
            World.all.Clear();
            Object.pendingDestroys.Clear();
            Scheduler.Reset();
            nextFrame.Clear();
            SceneManager.Reset();
            frame = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0f;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }
}
