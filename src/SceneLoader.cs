using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives scene loads. Nothing in this class reads it.
    /// </summary>
    public static int next_scene;
    // Use this for initialization
    void Start()
    {

	}

    // Update is called once per frame
    void Update()
    {

    }
}
