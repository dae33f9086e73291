// Stand-in for Unity's SceneManager: scenes are builders the host registers in build order; a load happens at
// the next PlayerLoop.Tick, destroys the root objects not kept by DontDestroyOnLoad, runs the builder and
// sends OnLevelWasLoaded(index).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only the name and build index are kept, whereas Unity's Scene also reports its path, load
    /// state and root objects.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> pending = new List<(int, LoadSceneMode, AsyncOperation)>();
        static Scene active = new Scene("", -1);

        public static event Action<string> Loaded;

        public static void Register(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i >= 0) scenes[i] = (name, build);
            else scenes.Add((name, build));
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(Check(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), mode);

        static int IndexOf(string name)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i < 0)
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return i;
        }

        static int Check(int index)
        {
            if (index >= 0 && index < scenes.Count) return index;
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            return -1;
        }

        static AsyncOperation Queue(int index, LoadSceneMode mode)
        {
            if (index < 0) return null;
            var op = new AsyncOperation();
            pending.Add((index, mode, op));
            return op;
        }

        // Called by PlayerLoop.Tick: the loads asked for before this frame.
        internal static void LoadPending()
        {
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var (index, mode, op) in loads)
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var g in World.all.ToArray())
                        if (Object.Alive(g) && g.transform.parentT is null && !g.keepOnLoad) Object.DestroyNow(g);
                var scene = scenes[index];
                PlayerLoop.Build(scene.build);
                if (mode == LoadSceneMode.Single) active = new Scene(scene.name, index);
                // A queued load finishes whole within one tick, and progress is set straight to 1
                // with isDone. In Unity, an asynchronous load advances over several frames.
                op.progress = 1f;
                op.isDone = true;
                World.Send("OnLevelWasLoaded", index);
                Loaded?.Invoke(scene.name);
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            active = new Scene("", -1);
        }
    }
}
