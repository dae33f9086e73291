using UnityEngine;

public class PopupShareVideoFB : MonoBehaviour
{
    public static string path;

    FacebookManager fb;
    TwitterManager tw;
    bool shared;

    void OnEnable()
    {
        // Both are looked up on this object each enable. GetComponent yields null when one is
        // absent.
        fb = GetComponent<FacebookManager>();
        tw = GetComponent<TwitterManager>();
        shared = false;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
