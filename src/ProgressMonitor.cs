/*
 * Each frame shows the progress object while inshare is set or any monitored object is active in
 * the hierarchy, and hides it otherwise.
 */
using UnityEngine;

public class ProgressMonitor : MonoBehaviour {

    public GameObject progress;
    public GameObject[] monitors;

    public static bool inshare;

    void Update()
    {
        var showProgress = inshare;
        for( int i = 0; i < monitors.Length; i++)
        {
            if( monitors[i].activeInHierarchy)
            {
                showProgress = true;
            }
        }

        // SetActive is called only when the state actually changes.
        if( progress.activeInHierarchy != showProgress)
            progress.SetActive(showProgress);
    }
}
