using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh device (own storage folder) with the example's scenes registered.
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Device.Reset();
        Host.Setup();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
    }

    // The test photo (astronaut.png): TEST_PHOTO, as .ci/run sets it, else .data/ in the checkout.
    protected static string Photo
    {
        get
        {
            var path = Environment.GetEnvironmentVariable("TEST_PHOTO");
            if (!string.IsNullOrEmpty(path)) return path;
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, ".data", "astronaut.png"))) dir = dir.Parent;
            return dir == null ? null : Path.Combine(dir.FullName, ".data", "astronaut.png");
        }
    }

    protected static void Run(float seconds)
    {
        Host.RunUntil(() => false, seconds);
    }

    // Loads a scene as the game does and waits until it is the active one.
    protected static void LoadScene(string name)
    {
        SceneManager.LoadScene(name);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == name, 2f), "scene " + name + " did not load");
        Run(0.1f);
    }
}
