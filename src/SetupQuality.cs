/*
 * Picks a quality level from memory size and screen width and keeps the screen awake. On the first
 * Update it starts loading the "title" scene asynchronously and shows the progress object until
 * the load is done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SetupQuality : MonoBehaviour
{
    public GameObject progress;
    bool loadPending = true;

    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Example: 1024 MB at width 720 passes the first test but fails the second on width,
        // giving level 1. Devices that pass both tests keep their current level.
        if (SystemInfo.systemMemorySize < 600 || Screen.width < 480)
            QualitySettings.SetQualityLevel(0);
        else if (SystemInfo.systemMemorySize < 1600 || Screen.width < 750)
            QualitySettings.SetQualityLevel(1);

        Application.runInBackground = true;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    void Update()
    {
        if (loadPending)
        {
            loadPending = false;
            // Clearing the flag first means the load coroutine is started only once.
            StartCoroutine(LoadingScreen(SceneManager.LoadSceneAsync("title")));
        }
    }

    IEnumerator LoadingScreen(AsyncOperation async)
    {
        progress.SetActive(true);

        while (!async.isDone)
        {
            yield return 0;
        }

        progress.SetActive(false);
    }
}
