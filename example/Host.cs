// The host's part: what Unity does before and around the game's scripts. It sets the stand-in
// device, registers the scenes in build order (their builders make each scene's objects) and the
// WebCamShooter prefab, and ticks the player loop.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    /// <summary>
    /// Resets the player loop and the device first, so a second Setup starts clean. Without a given
    /// root, a fresh temporary directory prefixed "device" is created.
    /// </summary>
    public static void Setup(string storageRoot = null)
    {
        PlayerLoop.Reset();
        Device.Reset();
        Device.StorageRoot = storageRoot ?? Directory.CreateTempSubdirectory("device").FullName;
        // The 1080 by 1920 screen matches the Final canvas's reference size.
        Device.ScreenWidth = 1080;
        Device.ScreenHeight = 1920;
        Device.StreamingAssetsPath = "/usr/share/opencv4/haarcascades";

        Register("loader", MenuScenes.Loader);
        Register("start", MenuScenes.Start);
        Register("title", MenuScenes.Title);
        Register("getimage", GetImageScene.Build);
        Register("Final", FinalScene.Build);
        // The prefab is made once and kept across scene loads by DontDestroyOnLoad, then
        // registered with Resources under "WebCamShooter".
        var prefab = GetImageScene.WebCamShooterPrefab();
        UnityEngine.Object.DontDestroyOnLoad(prefab);
        Resources.Register("WebCamShooter", prefab);
    }

    static void Register(string name, Action build)
    {
        // Logs the scene name before that scene's builder runs.
        SceneManager.Register(name, () => { Console.WriteLine("[host] scene loaded: " + name); build(); });
    }

    public static void LoadFirstScene()
    {
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Time here is simulated: each pass adds dt, so 10 seconds at the default 1/30 is about 300
    /// ticks. done is checked before every tick and once more after the last.
    /// </summary>
    public static bool RunUntil(Func<bool> done, float seconds, float dt = 1f / 30)
    {
        for (float t = 0; t < seconds; t += dt)
        {
            if (done()) return true;
            // At the default 1/30 s, this sleeps 33 ms.
            if (WWW.Pending > 0) System.Threading.Thread.Sleep((int)(dt * 1000)); // a frame lasts dt while downloads run
            PlayerLoop.Tick(dt);
        }
        return done();
    }

    public static string ActiveScene => SceneManager.GetActiveScene().name;

    public static GameObject Make(string name, Transform parent = null, string tag = null, params Type[] components)
    {
        var go = new GameObject(name);
        // Passing false keeps the local position, rotation and scale rather than the world values.
        if (parent != null) go.transform.SetParent(parent, false);
        if (tag != null) go.tag = tag;
        // Components are added in the given order while the object is still active.
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    public static GameObject Inactive(string name, Transform parent = null)
    {
        var go = Make(name, parent);
        go.SetActive(false);
        return go;
    }
}
