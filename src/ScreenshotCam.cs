using UnityEngine;

// Sits on the share popups; ShareMenu.ShareImage tells it where the picture is to be shared.
public class ScreenshotCam : MonoBehaviour
{
    public enum SHARE
    {
        ALL
    }

    public SHARE type;
}
