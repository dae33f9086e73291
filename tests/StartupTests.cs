/*
 * Checks the scene chain from the first scene through start and title to Final, the quality level
 * chosen from memory and screen width, and the OBB loader that waits for expansion files.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
    static GameObject Progress() => GameObject.Find("Progress");

    [Fact]
    public void StartupChainReachesFinal()
    {
        // With IsObb off the loader is skipped: start comes within 0.1 s with no GUI labels; the
        // flag is set back to true at the end.
        MenuScenes.IsObb = false;
        Host.LoadFirstScene();
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "start", 0.1f));
        Assert.Empty(GUI.Labels);
        Assert.True(Progress().activeSelf);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "title", 1));
        var menu = Object.FindObjectOfType<MainMenuController>();
        menu.OpenNoSoundPopup();
        Assert.True(menu.noSoundPopup.activeSelf);
        menu.CloseNoSoundPopup();
        Assert.False(menu.noSoundPopup.activeSelf);
        Object.FindObjectOfType<MenuTitle>().LoadMainMenu();
        Assert.True(Progress().activeSelf);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "Final", 1));
        menu.Quit();
        Assert.True(Application.QuitCalled);
        MenuScenes.IsObb = true;
    }

    [Fact]
    public void QualityLevelFollowsMemoryAndWidth()
    {
        // Memory below 600 MB or width below 480 gives level 0, below 1600 MB or width below 750
        // gives 1, otherwise 5; each row sits on one of these borders.
        foreach (var (mb, w, level) in new[] { (599, 1080, 0), (2048, 479, 0), (600, 480, 1), (1599, 1080, 1), (2048, 749, 1), (1600, 750, 5) })
        {
            QualitySettings.Reset();
            Device.SystemMemoryMB = mb;
            Device.ScreenWidth = w;
            LoadScene("start");
            Assert.Equal(level, QualitySettings.GetQualityLevel());
        }
    }

    [Fact]
    public void ObbLoaderWaitsForExpansionFiles()
    {
        MenuScenes.IsObb = true;
        int fetches = GooglePlayDownloader.FetchRequests;
        Host.LoadFirstScene();
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "start", 0.2f));
        // Without expansion files the loader reports the main file missing and requests a
        // download.
        Assert.Contains("Main = ... NOT AVAILABLE", GUI.Labels);
        Assert.True(GooglePlayDownloader.FetchRequests > fetches);

        // After Host.Setup runs again, a main and a patch file of version 3 for the package are
        // written; the loader then stays up at 0.4 s, lists the patch file and moves on to start
        // within 1 s.
        Host.Setup();
        string dir = GooglePlayDownloader.GetExpansionFilePath();
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(dir + "/main.3." + Device.PackageId + ".obb", new byte[100]);
        File.WriteAllBytes(dir + "/patch.3." + Device.PackageId + ".obb", new byte[10]);
        Host.LoadFirstScene();
        Run(0.4f);
        Assert.Equal("loader", Host.ActiveScene);
        Assert.Contains("Patch = .../patch.3." + Device.PackageId + ".obb", GUI.Labels);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "start", 1));
    }
}
