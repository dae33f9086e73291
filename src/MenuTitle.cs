/*
 * Plays the click sound, frees unused assets and forces a garbage collection, then loads the
 * "Final" scene asynchronously while the progress object is shown until the load is done.
 */
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuTitle : MonoBehaviour {

    public GameObject progress;
	public void LoadMainMenu()
	{
		Control.PlayClick();
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		StartCoroutine(this.LoadingScreen(SceneManager.LoadSceneAsync("Final",LoadSceneMode.Single)));
    }
    private IEnumerator LoadingScreen(AsyncOperation async)
    {
        progress.SetActive(true);
        while(!async.isDone)
        {
            yield return null;
        }
        progress.SetActive(false);
    }
}
