/*
 * Wraps static Java calls through the Android bridge. Init looks up the current Unity activity and
 * a Java encoder class. Every method except IsInited first runs Init when the class handle is
 * null, then forwards its arguments. Calls that need a context pass the activity first. Frames can
 * be added by file name or as JPEG bytes, and StopVideoEncoder returns and logs the Java side's
 * string.
 */
using UnityEngine;

public class VideoEncoder : MonoBehaviour
{
    static AndroidJavaClass androidJC;
    static AndroidJavaObject jo;
    static AndroidJavaClass jc;

    public static void Init()
    {
        androidJC = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        jo = androidJC.GetStatic<AndroidJavaObject>("currentActivity");
        
        jc = new AndroidJavaClass("com.crispy.videoencoder.VideoEncoder");
    }

    /// <summary>
    /// Checks only the class handle, so it reports whether Init has run without triggering it.
    /// </summary>
    public static bool IsInited()
    {
        return jc != null;
    }

    public static string GetLocation()
    {
        if (jc == null) Init();
        return jc.CallStatic<string>("GetLocation", jo);
    }


    public static bool isFrameHandled()
    {
        if (jc == null) Init();
        return jc.CallStatic<bool>("isFrameHandled");
    }

    public static string GetChipset()
    {
        if (jc == null) Init();
        return jc.CallStatic<string>("GetChipset");
    }

    /// <summary>
    /// bitrate defaults to 4000000. All eight values, the activity first, go to the Java method in
    /// this order.
    /// </summary>
    public static void StartEncoder(string fname, bool cache, int fps, int w, int h, int idx, int bitrate = 4000000)
    {
        if (jc == null) Init();
        jc.CallStatic("StartEncoder", jo, fname, cache, fps, w, h, idx, bitrate);
    }

    public static void AddFrame(string fname)
    {
        if (jc == null) Init();
        jc.CallStatic("AddFrame", fname);
    }

    public static void FlushMem()
    {
        if (jc == null) Init();
        jc.CallStatic("FlushMem");
    }

    public static void AddFrameJPG(byte[] col, int size)
    {
        if (jc == null) Init();
        // size is forwarded as given alongside the byte array.
        jc.CallStatic("AddFrameJPG", col, size);
    }

    public static string StopVideoEncoder()
    {
        if (jc == null) Init();
        string r = jc.CallStatic<string>("StopEncoder");
        Debug.Log("ENCODER RETURNED: " + r);
        return r;
    }

    public static void UpdateGallery(string path)
    {
        Debug.LogWarning("UpdateGallery!");
        if (jc == null) Init();
        jc.CallStatic("UpdateGallery", jo, path);
        Debug.LogWarning("UpdateGallery END");
    }

    public static string GetExternalStorage()
    {
        if (jc == null) Init();
        return jc.CallStatic<string>("GetExternalStorage");
    }
}
