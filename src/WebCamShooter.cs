/*
 * Shows a live webcam feed on a plane while hiding the main canvas, and hands a captured frame to
 * ImageLoader. OnEnable starts the first camera and ChangeCam cycles through devices; Update keeps
 * the plane's aspect ratio matching the feed. Accept grabs a frame after rendering and passes it
 * with its rotation to ImageLoader.prev_loader. Exit restores the canvas and destroys this object
 * without capturing.
 */
using UnityEngine;
using System.Collections;

public class WebCamShooter : MonoBehaviour {

	public GameObject prevcam;
    public GameObject plane;

    private string device;
    private WebCamTexture mCamera;
    private int w, h;
    private int camidx = 0;
    private Vector3 scl;

    public void ChangeCam()
    {
        mCamera.Stop();
        Destroy(mCamera);
        WebCamDevice[] devices = WebCamTexture.devices;
        // Wraps to the first device after the last one.
        camidx = (camidx + 1) % devices.Length;
        device = devices[camidx].name;
        mCamera = new WebCamTexture(device, 512, 512);

        // A Play that throws is tried once more.
        try { mCamera.Play(); } catch { mCamera.Play(); }

        // Rotates the plane by the feed's reported rotation plus a half turn.
        plane.transform.localRotation = Quaternion.Euler(0, 0, mCamera.videoRotationAngle + 180);

        plane.GetComponent<Renderer>().material.mainTexture = mCamera;
    }

    void OnEnable()
    {
        prevcam = GameObject.Find("MainCanvas");
        prevcam.SetActive(false);

        WebCamDevice[] devices = WebCamTexture.devices;

        if (devices.Length > 0)
            device = devices[0].name;

        mCamera = new WebCamTexture(device, 512, 512);

        plane.GetComponent<Renderer>().material.mainTexture = mCamera;

        try { mCamera.Play(); } catch { mCamera.Play(); }

        plane.GetComponent<Renderer>().material.mainTexture = mCamera;

        plane.transform.localRotation = Quaternion.Euler(0, 0, mCamera.videoRotationAngle + 180);
    }

    /// <summary>
    /// Also hides ImageLoader.prev_loader's processing object before destroying this object.
    /// </summary>
    public void Exit()
    {
        mCamera.Stop();
        prevcam.SetActive(true);
        gameObject.SetActive(false);

        ImageLoader.prev_loader.processing.SetActive(false);

        Destroy(gameObject);
    }

    IEnumerator coTakeCamPic()
    {
        // Waits until the end of the frame so the texture's current frame can be read.
        yield return new WaitForEndOfFrame();

        Debug.Log("Init webacm: " + mCamera.width + "x" + mCamera.height + "  rot: " + mCamera.videoRotationAngle);

        Texture2D t = new Texture2D(mCamera.width, mCamera.height, TextureFormat.RGBA32, false);
        t.SetPixels32(mCamera.GetPixels32());

        mCamera.Stop();
        gameObject.SetActive(false);

        ImageLoader.prev_loader.CameraShot(t, mCamera.videoRotationAngle);
    
        prevcam.SetActive(true);
    }

    public void Accept()
    {
        StartCoroutine(coTakeCamPic());
    }

    /// <summary>
    /// Stretches the plane width to the feed's aspect ratio; for example, 640x480 gives an x scale
    /// of 1.333 with y at 1.
    /// </summary>
    void Update()
    {
        w = mCamera.width;
        h = mCamera.height;
        scl = Vector3.one;
        scl.x = (float)w / (float)h;
        scl.y = 1f;

        plane.transform.localScale = scl;
    }
}
