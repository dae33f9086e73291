/*
 * Gets the app's expansion (OBB) files in place before it enters the "start" scene. Start asks
 * GooglePlayDownloader for the expansion directory and requests a fetch when the main OBB path is
 * missing. It then runs loadLevel, which polls for the main file every half second, opens it
 * through WWW and loads the scene. On Android, OnGUI shows the main and patch paths and can itself
 * request a fetch and load the scene once. With isObb cleared, OnGUI draws nothing and Start loads
 * the scene at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

public class BRANELORObbLoader : MonoBehaviour {
    private string expPath;
    private string mainPath;

    private string patchPath;
    private bool downloadStarted;
    private bool isStarted;
    public bool isObb = true;
    private readonly string lvlToLoad = "start";
    /// <summary>
    /// Step-by-step log text that Start and loadLevel append to; nothing here clears it.
    /// </summary>
    private string message = string.Empty;

    void OnGUI() {
        if (!isObb) {
            return;
        }
        if (!GooglePlayDownloader.RunningOnAndroid()) {
            GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                "Use GooglePlayDownloader only on Android device!");
            return;
        }
        expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null) {
            GUI.Label(new Rect(10, 10, Screen.width - 10, 20), "External storage is not available!");
        }
        else
        {
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
            // Substring strips the expansion directory prefix, so a main path of expPath plus
            // "/main.obb" shows as "Main = .../main.obb"; this expects each path to begin with
            // expPath.
            GUI.Label(new Rect(10, 10, Screen.width - 10, 20),
                "Main = ..." + (mainPath == null ? " NOT AVAILABLE" : mainPath.Substring(expPath.Length)));
            GUI.Label(new Rect(10, 25, Screen.width - 10, 20),
                "Patch = ..." + (patchPath == null ? " NOT AVAILABLE" : patchPath.Substring(expPath.Length)));
            // OnGUI runs several times per frame, so isStarted lets this fetch and scene load be
            // asked for once.
            if (!isStarted && (mainPath == null || patchPath == null)) {
                isStarted = true;
                GooglePlayDownloader.FetchOBB();
                SceneManager.LoadScene(lvlToLoad);
            }
        }
    }

    // Use this for initialization
    private void Start() {
        if (!isObb) {
            SceneManager.LoadScene(lvlToLoad);
            return;
        }
        expPath = GooglePlayDownloader.GetExpansionFilePath();

        // Without an expansion directory no coroutine starts, so Start does not load the scene on
        // this path.
        if (expPath == null) {
            message += "\nOBB DOWNLOAD: External Path not found\n";
        }
        else {
            string mPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            string pPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
            message += "\nOBB DOWNLOAD: External Path: " + expPath + "\n";
            message += "\nOBB DOWNLOAD: Main Path: " + mPath + "\n";
            message += "\nOBB DOWNLOAD: Patch Path: " + pPath + "\n";
            // Both branches run loadLevel; a fetch is requested first only when the main file is
            // missing.
            if (mPath == null) {
                message += "\nOBB DOWNLOAD: Main was null and OBB will be fetched now\n";
                GooglePlayDownloader.FetchOBB();
                message += "\nOBB DOWNLOAD: OBB has been fetched\n";
                StartCoroutine(loadLevel());
            }
            else {
                StartCoroutine(loadLevel());
            }
        }
    }

    protected IEnumerator loadLevel() {
        string mainPath;
        do {
            message += "\nOBB DOWNLOAD: Trying to fetch main path\n";
            // The wait comes before each check, so even a file that is already present costs half
            // a second, and polling goes on as long as the path stays null.
            yield return new WaitForSeconds(0.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
            message += "\nOBB DOWNLOAD: Main path = " + mainPath + "\n";
        } while (mainPath == null);
        yield return 0;

        // downloadStarted lets only the first run that gets here load the file and the scene.
        if (!downloadStarted) {
            message += "\nOBB DOWNLOAD: Load OBB from mainPath: " + mainPath + "\n";
            downloadStarted = true;
            string uri = "file://" + mainPath;
            WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
            yield return www;

            // On an error the scene is not loaded and the error is only added to the message.
            if (www.error != null)
                message += "\n www error " + www.error;
            else
            {
                message += "\nOBB DOWNLOAD: OBB loaded. Procede to next level...\n";
                SceneManager.LoadScene(lvlToLoad);
            }
        }
    }
}
