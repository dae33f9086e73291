/*
 * Lets the user pick a face photo, finds the face in it and places draggable eye, ear and mouth
 * markers, then carries the result into the "Final" scene, where it is mapped onto tagged models.
 * Photos from the gallery, the camera, a saved slot, a rotation or an edited texture all enter
 * through SetupTexture. SetupTexture owns or borrows the texture, clears its border, sets aspect
 * and runs the cascade and face tracker to place the markers. While "getimage" is active, Update
 * drives UpdateScene1: touches move markers or pan the photo, and marker positions are turned back
 * into UVs. AcceptPhoto saves the photo, derives pos3d and scl3d from the markers and loads
 * "Final", where UpdateScene2 uses them with the UVs and asp; the object survives scene loads and
 * publishes itself through Instance.
 */
using UnityEngine;
using System.Collections;
using OpenCVForUnity;
using System.Text;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Advertisements;

public class ImageLoader : MonoBehaviour {

    public Image image1, image2;
    public Texture2D def_tex;
    public GameObject marker_left_eye, marker_left_ear, marker_right_eye, marker_right_ear, marker_mouth;
    public GameObject btn_ok, btn_plus;
    public GameObject processing, google_camera;
    public Text[] txts_bubble;

    public Texture2D texture;
    public int width, height;

    /// <summary>
    /// Ratio from SetupTexture that scales UVs against world space; one component is 1 and the
    /// other is the long side of the photo over the short side.
    /// </summary>
    public Vector2 aspect;
    public Vector3 trans;
    /// <summary>
    /// Pan of the photo in UV units, changed by dragging the photo itself in UpdateScene1 and
    /// subtracted in both UV matrices; reset to zero whenever a new texture is set up.
    /// </summary>
    public Vector3 offset;

    /// <summary>
    /// Base UV scale; UpdateScene2 replaces x and y with the size derived from the marker UVs.
    /// </summary>
    public Vector3 scale = Vector3.one;

	public float def_max_globalscale { get; private set; }
	/// <summary>
	/// Current zoom, applied as the main camera's orthographic size every Update; UpdateScene1
	/// keeps it between 2 and def_max_globalscale, and the marker limits scale with it.
	/// </summary>
	public float globalscale;
    public float rotation;
    /// <summary>
    /// Last matrix sent to the shader's _TextureRotation by MtxUpdateBG or MtxUpdateFace.
    /// </summary>
    public Matrix4x4 uvmtx;

	public static ImageLoader prev_loader;
	/// <summary>
	/// Set in OnEnable from the reported system memory: false below 600 MB, true otherwise.
	/// </summary>
	public static bool isHd = false;

    void OnEnable()
    {
        if (SystemInfo.systemMemorySize < 600) isHd = false;
        else isHd = true;
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
    }

    /// <summary>
    /// Publishes this object as Instance and prev_loader and keeps it across scene loads, so the
    /// marker data it holds is still there in "Final". Markers start hidden and state 0 keeps them
    /// hidden until a photo has been processed; refresh lets UpdateScene2 run its one-time setup.
    /// </summary>
    void Awake() {
		Instance = this;
		def_max_globalscale = Constants.ORTHOSIZE_MAX;
        GetComponent<Renderer>().sharedMaterial.mainTexture = def_tex;
		globalscale = def_max_globalscale;
        prev_loader = null;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        prev_loader = this;
        DontDestroyOnLoad(gameObject);

        marker_left_eye.SetActive(false);
        marker_left_ear.SetActive(false);
        marker_right_eye.SetActive(false);
        marker_right_ear.SetActive(false);
        marker_mouth.SetActive(false);
        btn_plus.SetActive(false);

        refresh = true;
        state = 0;

        SetupLocalNotifs();
    }

    string oldimage1, oldimage0;
    /// <summary>
    /// Maps a slot to its file in the temporary cache: 0 is the newest accepted photo and 1 the one
    /// before, as coAcceptPhoto shifts files up. Any other id gives an empty string, which
    /// File.Exists rejects, so callers then do nothing.
    /// </summary>
    string GetImgFile(int id) {
        oldimage0 = Application.temporaryCachePath + "/oldimg0.png"; 
        oldimage1 = Application.temporaryCachePath + "/oldimg1.png";
        if (id==0) return oldimage0;
        if (id==1) return oldimage1;
        return string.Empty;
    }

    GameObject webcam;

    /// <summary>
    /// 0 before a photo has been processed, 1 once SetupTexture has run detection; UpdateScene1
    /// shows and edits markers only in state 1.
    /// </summary>
    int state;
    /// <summary>
    /// Marker positions in texture UVs (0 to 1, origin bottom left), first from the tracker and
    /// then from ConvertWorldToUV on each frame a photo is shown.
    /// </summary>
    Vector2 leye, reye, mouth;
    public Vector2 lEar { get; private set; }
    public Vector2 rEar { get; private set; }

    /// <summary>
    /// Fills the two thumbnail slots from the saved photos, hiding any slot whose file is missing
    /// or too small.
    /// </summary>
    void Start () {
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
        VideoEncoder.FlushMem();

        btn_ok.SetActive(false);
        processing.SetActive(false);

        Sprite spr1 = LoadImage(0);
        Sprite spr2 = LoadImage(1);
        if (spr1!=null) image1.sprite = spr1;
        else image1.gameObject.SetActive(false);
        if (spr2!=null) image2.sprite = spr2;
        else image2.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns a marker's screen offset from this object's centre into UVs. The camera is briefly set
    /// to the default size so the result does not depend on the current zoom, then set back to
    /// globalscale. Example: an offset of a quarter screen width to the right with aspect.x 1 gives
    /// u = 0.25 + 0.5 = 0.75.
    /// </summary>
    Vector2 ConvertWorldToUV(GameObject marker) {
		Camera.main.orthographicSize = def_max_globalscale;
        Vector3 pt1 = Camera.main.WorldToScreenPoint(marker.transform.position);
        Vector3 pt0 = Camera.main.WorldToScreenPoint(transform.position);
        pt1 -= pt0;
        Vector2 uv = Vector2.zero;
            uv.x = ((pt1.x) / Screen.width) * aspect.x + 0.5f;
            uv.y = ((pt1.y) / Screen.width) * aspect.y + 0.5f;
        Camera.main.orthographicSize = globalscale;
        return uv;
    }

    /// <summary>
    /// Inverse mapping used to place markers: centre the UV, undo the aspect, scale by this
    /// object's size and add its position. Example: uv (0.75, 0.5), aspect (1, 1) and localScale 10
    /// give an offset of (2.5, 0) from the object's position; the returned z is 0.
    /// </summary>
    public Vector3 ConvertUVToWorld(Vector2 uv) {
        uv.x -= 0.5f;
        uv.y -= 0.5f;
        uv.x /= aspect.x;
        uv.y /= aspect.y;
        uv.x *= transform.localScale.x;
        uv.y *= transform.localScale.y;

        Vector3 wv = (Vector3)uv;
            wv.z = 3;
        Vector3 p = wv + transform.position;
        p.z = 0;
        return p;
    }

    /// <summary>
    /// Builds the UV matrix for this background quad: the scale stretches by aspect, and the
    /// translation recentres the stretched image and then subtracts the pan. Example: scale 1,
    /// aspect (1.333, 1) and no offset give s = (1.333, 1) and trans = (-0.167, 0), so UV 0.5 still
    /// maps to 0.5 on both axes.
    /// </summary>
    void MtxUpdateBG(Renderer rnd) {
        Vector3 s = scale;

        // trans is shared with MtxUpdateFace and is added to below, so it is zeroed first.
        trans = Vector2.zero;
            s.x *= aspect.x;
            s.y *= aspect.y;
            trans.x += (-s.x / 2f) + 0.5f - offset.x;
            trans.y += (-s.y / 2f) + 0.5f - offset.y;

        uvmtx = Matrix4x4.TRS(trans,Quaternion.identity, s);
        rnd.sharedMaterial.SetMatrix("_TextureRotation", uvmtx);
    }

    /// <summary>
    /// Builds the UV matrix for a face model. x is mirrored and widened slightly beyond aspect, and
    /// the anchor offset is rotated by the eye angle. The result is placed at the eye midpoint
    /// minus the pan, with the same rotation applied to the UVs. It reads leye, reye, rotation and
    /// offset as UpdateScene1 left them.
    /// </summary>
    void MtxUpdateFace(Renderer rnd) {
        Vector3 s = scale;
        s.x *= -(aspect.x + 0.1f);
        s.y *= aspect.y;

        trans.x = -0.5f * s.x;
        trans.y = -0.5836667f * s.y;
        trans = Rotate2d(trans, rotation);
        uvmtx = Matrix4x4.TRS(trans + new Vector3((leye.x + reye.x) / 2f - offset.x, (leye.y + reye.y) / 2f - offset.y, 0), Quaternion.Euler(0, 0, rotation), s);

        rnd.sharedMaterial.SetMatrix("_TextureRotation", uvmtx);
    }

    /// <summary>
    /// Counter-clockwise rotation by degrees; (1, 0) turned by 90 gives about (0, 1).
    /// </summary>
    Vector2 Rotate2d(Vector2 v, float rot) {
        rot *= Mathf.Deg2Rad;
        Vector2 vn;
            vn.x = v.x * Mathf.Cos(rot) - v.y * Mathf.Sin(rot);
            vn.y = v.y * Mathf.Cos(rot) + v.x * Mathf.Sin(rot);
        return vn;
    }

    string[] notifTexts = new string[]
    { "Any birthday to celebrate? Make your friend older with OLD FACE TALKING",
        "Try celebrities face older with OLD FACE TALKING",
        "Need fun ? OLD FACE TALKING makes you happy" };
    /// <summary>
    /// Schedules one local notification for 18:30 on the next Monday or Thursday and stores that
    /// time. Because the stored time lies in the future, later calls return at the hours check
    /// until it has passed, so Awake and quitting do not reschedule it. Example: on a Friday at
    /// 20:00, dt starts at Saturday 18:30 and moves to Monday 18:30, and the delay is the seconds
    /// in between.
    /// </summary>
    void SetupLocalNotifs()
    {
        var lastNotifTime = System.DateTime.MinValue;
        var lastDtString = PlayerPrefs.GetString("lastNotifDtTicks");
        if (!string.IsNullOrEmpty(lastDtString))
            System.DateTime.TryParse(lastDtString, out lastNotifTime);
        var Now = System.DateTime.Now;
        // Truncated to whole hours, so a stored time in the future, or one less than an hour past,
        // returns early.
        var diffHours = (int)Now.Subtract(lastNotifTime).TotalHours;
        if (diffHours <= 0) return;

        var dt = new System.DateTime(Now.Year, Now.Month, Now.Day,
            18, 30, 0, System.DateTimeKind.Local);
        // Once today's 18:30 has passed, the search starts from tomorrow.
        if (dt <= Now)
            dt = dt.AddDays(1);

        // Tuesday to Thursday are advanced to Thursday; every other day is advanced to the next
        // Monday.
        if ((int)dt.DayOfWeek > 1 && (int)dt.DayOfWeek <= 4)
        {
            while ((int)dt.DayOfWeek > 1 && (int)dt.DayOfWeek < 4)
                dt = dt.AddDays(1);
        }
        else
        {
            while (dt.DayOfWeek != System.DayOfWeek.Monday)
                dt = dt.AddDays(1);
        }

        var notifText = notifTexts[Random.Range(0, notifTexts.Length)];
        // Clears earlier notifications so that only this one is pending.
        AndroidNotificationManager.Instance.CancelAllLocalNotifications();
        AndroidNotificationManager.Instance.ScheduleLocalNotification(notifText,
            notifText, (int)System.TimeSpan.FromTicks(dt.Ticks - Now.Ticks).TotalSeconds);
        // Stored in the current culture's text format; text that no longer parses, e.g. after a
        // language change, counts as no earlier time.
        PlayerPrefs.SetString("lastNotifDtTicks", dt.ToString());
        PlayerPrefs.Save();
    }

    void OnApplicationQuit()
    {
        SetupLocalNotifs();
    }

    /// <summary>
    /// On resuming after a gallery request, the busy indicator is hidden and the request flag
    /// cleared.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (ShowAdmob.instance != null)
            ShowAdmob.instance.HideASAP();

        if (!pauseStatus && getImageFromGalleryOrCam)
        {
            getImageFromGalleryOrCam = false;
            processing.SetActive(false);
        }
    }

    bool getImageFromGalleryOrCam = false;
    /// <summary>
    /// Subscribes both result handlers before opening the picker; OnImagePicked removes them again.
    /// </summary>
    public void GetImageFromGallery()
    {
        Control.PlayClick();
        processing.SetActive(true);
        Resources.UnloadUnusedAssets();
        AndroidCamera.Instance.OnImagePicked += OnImagePicked;
        AndroidCamera.Instance.OnImageSaved += OnImageSaved;

        getImageFromGalleryOrCam = true;
        AndroidCamera.Instance.GetImageFromGallery();
    }

    /// <summary>
    /// Creates the WebCamShooter prefab; while it is active, Update skips all scene logic.
    /// </summary>
    public void GetImageFromCamera()
    {
        processing.SetActive(true);
        webcam = Instantiate<GameObject>((GameObject)Resources.Load("WebCamShooter"));
        webcam.SetActive(true);
    }

    /// <summary>
    /// Encodes the texture as PNG and hands it to Downloader under the name oldimg{id}.png.
    /// </summary>
    void SaveTexture(Texture2D t, int id) {
        string fn = "oldimg" + id + ".png";
        Downloader.instance.SaveTextureToFile(t.EncodeToPNG(), fn);
    }

    /// <summary>
    /// Single entry for every new photo. With loaded set, the texture is used as is and marked in
    /// dontdestroyme so the next setup will not destroy it; otherwise a clone is made and owned.
    /// Any nonzero prerotation other than 270 or 180 turns one quarter the default way. Work is
    /// spread over frames with WaitForEndOfFrame, and the busy indicator stays on until detection
    /// ends.
    /// </summary>
    IEnumerator SetupTexture(Texture2D tex, bool loaded, int prerotation = 0) {
        Debug.Log("Setup coroutine started!");
        // Releases the previous texture unless it was borrowed.
        if (texture != null && !dontdestroyme)
            Destroy(texture);

        Debug.Log("Build new texture. is it preloaded? " + loaded);
        // This runs before the first yield, so a caller that starts this coroutine and then sets
        // dontdestroyme overrides the value set here.
        dontdestroyme = loaded;
        processing.SetActive(true);

        yield return new WaitForEndOfFrame();

        System.GC.Collect();

        yield return new WaitForEndOfFrame();

        btn_ok.SetActive(true);
        width = tex.width;
        height = tex.height;

        yield return new WaitForEndOfFrame();

        Debug.Log("Clone the texture");
        if (loaded) texture = tex;
        else texture = Instantiate<Texture2D>(tex);

        // 90 rotates one way and 270 the other; 180 is two 90-degree turns in the same direction,
        // the second from the turned size. A clone or an intermediate turn is released once turned.
        if (prerotation != 0)
        {
            bool dir = false;
            if (prerotation == 270) dir = true;
            Texture2D unturned = texture;
            texture = RotatePixels(dir);
            if (!loaded) Destroy(unturned);
            if (prerotation == 180)
            {
                width = texture.width;
                height = texture.height;
                unturned = texture;
                texture = RotatePixels(dir);
                Destroy(unturned);
            }
            width = texture.width;
            height = texture.height;
        }
        Debug.Log(" texture datas: " + width + " x " + height);
        // Clears a two-pixel border on every side; with Clamp wrapping, UVs outside 0 to 1 then
        // sample transparent pixels instead of stretched edge colours.
        for (int y = 0; y < height; y++)
        {
            texture.SetPixel(0, y, Color.clear);
            texture.SetPixel(1, y, Color.clear);
            texture.SetPixel(width - 1, y, Color.clear);
            texture.SetPixel(width - 2, y, Color.clear);
        }
        for (int x = 0; x < width; x++)
        {
            texture.SetPixel(x, height - 1, Color.clear);
            texture.SetPixel(x, height - 2, Color.clear);
            texture.SetPixel(x, 0, Color.clear);
            texture.SetPixel(x, 1, Color.clear);
        }
        texture.Apply();
        texture.wrapMode = TextureWrapMode.Clamp;

        Debug.Log("Texture modifications done");
        // Example: 600x800 gives aspect (1.333, 1); 800x600 gives (1, 1.333).
        if (height > width)
        {
            aspect.x = (float)height / (float)width;
            aspect.y = 1;
        }
        else
        {
            aspect.x = 1;
            aspect.y = (float)width / (float)height;
        }
        yield return new WaitForEndOfFrame();

        MtxUpdateBG(GetComponent<Renderer>());


        Debug.Log("Start image tracking");

        CascadeClassifier cascade = null;
        FaceTracker faceTracker = new FaceTracker(OpenCVForUnity.Utils.getFilePath("tracker_model.json"));
        FaceTrackerParams faceTrackerParams = new FaceTrackerParams(false, 20, 0.001);

        Mat imgMat = new Mat(height, width, CvType.CV_8UC3);
        Utils.texture2DToMat(texture, imgMat);

        cascade = new CascadeClassifier(Utils.getFilePath("haarcascade_frontalface_alt.xml"));
        if (cascade.empty()) Debug.LogError("cascade file is not loaded." +
                "Please copy from “FaceTrackerSample/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");

        Mat gray = new Mat(height, width, CvType.CV_8UC1);
        Imgproc.cvtColor(imgMat, gray, Imgproc.COLOR_RGB2GRAY);
        MatOfRect faces = new MatOfRect();
        // Histogram equalisation evens out lighting before the cascade runs on the grey image.
        Imgproc.equalizeHist(gray, gray);
        yield return new WaitForEndOfFrame();

        // Scale step 1.01 with 2 neighbours, and no face smaller than 15% of the image width, e.g.
        // 90 pixels for a 600-pixel-wide photo.
        cascade.detectMultiScale(gray, faces, 1.01f, 2, 0 | 6, new OpenCVForUnity.Size(gray.cols() * 0.15, gray.cols() * 0.15), new OpenCVForUnity.Size());
        Debug.Log("faces " + faces.dump());

        // Only the first detection is used. Its height is extended by 10% (200 becomes 220), and
        // the rectangle is clipped at the top left and to the image size before it seeds the
        // tracker.
        if (faces.rows() > 0)
        {
            faceTracker.reset();
            OpenCVForUnity.Rect[] faceRects = faces.toArray();
            OpenCVForUnity.Rect r = faceRects[0];
            r.height = r.height + (int)(r.height * 0.1f);
            if (r.x < 0) r.x = 0;
            if (r.y < 0) r.y = 0;
            if (r.width > gray.width()) r.width = gray.width();
            if (r.height > gray.height()) r.height = gray.height();
            faces.fromArray(r);

            Debug.Log("faces " + faces.dump());
            faceTracker.addPoints(faces);
        }
        // The first track runs on the colour Mat and draws the fitted shape into it, which is then
        // only disposed; the second track, on the grey image, supplies the points used.
        faceTrackerParams.itol = 500;
        if (faceTracker.track(imgMat, faceTrackerParams))
            faceTracker.draw(imgMat, new OpenCVForUnity.Scalar(255, 0, 0, 255), new OpenCVForUnity.Scalar(0, 255, 0, 255));
        // Marker editing is enabled whether or not a face was found.
        state = 1;

        yield return new WaitForEndOfFrame();
        if (faceTracker.track(gray, faceTrackerParams))
        {
            Point[] points = faceTracker.getPoints()[0];
            if (points.Length > 0)
            {
                int step=1;
                int px = 0, py = 0;
                // Steps 1 and 2 place the eye markers from tracker points 31 and 36. Steps 3 and 4
                // place each ear marker 1 unit outward and 0.7 down from its eye, in world units.
                while (step <= 4)
                {
                    if (step == 1)
                    {
                        px = (int)points[31].x;
                        // Image rows count down from the top while UVs count up, so y is flipped:
                        // in an 800-high image a point at row 300 gives v = 500 / 800 = 0.625.
                        py = height - (int)points[31].y;
                        leye.x = (float)px / (float)width;
                        leye.y = (float)py / (float)height;
                        marker_left_eye.transform.position = ConvertUVToWorld(leye);
                    }
                    else if (step == 2)
                    {
                        px = (int)points[36].x;
                        py = height - (int)points[36].y;
                        reye.x = (float)px / (float)width;
                        reye.y = (float)py / (float)height;
                        marker_right_eye.transform.position = ConvertUVToWorld(reye);


                    }
                    else if (step==3)
                    {
                        Vector3 newEarPos = marker_left_eye.transform.position;
                        newEarPos.x -= 1.0f;
                        newEarPos.y -= 0.7f;
                        marker_left_ear.transform.position = newEarPos;
                    }
                    else if (step==4)
                    {
                        Vector3 newEarPos = marker_right_eye.transform.position;
                        newEarPos.x += 1.0f;
                        newEarPos.y -= 0.7f;
                        marker_right_ear.transform.position = newEarPos;
                    }

                    step++;
                }
                {
                    // Point 61 gives the mouth marker, flipped the same way.
                    const int mouth_start_idx = 61;
                    px = (int)points[mouth_start_idx].x;
                    py = height - (int)points[mouth_start_idx].y;
                }
                mouth.x = (float)px / (float)width;
                mouth.y = (float)py / (float)height;
                marker_mouth.transform.position = ConvertUVToWorld(mouth);
            }
            else
            {
                state = 1;
            }
        }

        // The Mats and the classifier hold native memory, so they are disposed here; the tracker
        // is reset and dropped.
        if (imgMat != null)
            imgMat.Dispose();
        if (gray != null)
            gray.Dispose();
        if (faces != null)
            faces.Dispose();

        if (cascade != null)
        {
            cascade.Dispose();
            cascade = null;
        }
        if (faceTrackerParams != null)
        {
            faceTrackerParams = null;
        }
        if (faceTracker != null)
        {
            faceTracker.reset();
            faceTracker = null;
        }
        RenderTexture.active = null;

        processing.SetActive(false);
    }

    void OnImageSaved(GallerySaveResult result)
    {
        Debug.Log("OnImageSaved: " + result.imagePath);
        if (result.IsSucceeded)
        {

        }

        processing.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes both handlers and frees memory. On success it resets pan and zoom and sets up a
    /// clone of the picked image; otherwise it only hides the busy indicator.
    /// </summary>
    void OnImagePicked(AndroidImagePickResult result)
    {
        Debug.Log("OnImagePicked");
        AndroidCamera.Instance.OnImagePicked -= OnImagePicked;
        AndroidCamera.Instance.OnImageSaved -= OnImageSaved;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        VideoEncoder.FlushMem();

        if (result.IsSucceeded)
        {
            offset = Vector3.zero;
            globalscale = def_max_globalscale;
            StartCoroutine( SetupTexture(result.Image, false));
        }
        else
        {
            processing.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the shot texture directly, marked as borrowed so SetupTexture will not destroy it, and
    /// turns it by degree.
    /// </summary>
    public void CameraShot(Texture2D t, int degree) {
        offset = Vector3.zero;
		globalscale = def_max_globalscale;
        StartCoroutine(SetupTexture(t, true, degree));
    }

	/// <summary>
	/// Archives the photo, measures the face from the markers, and then loads Final.
	/// </summary>
	IEnumerator coAcceptPhoto()
    {
        processing.SetActive(true);

        yield return new WaitForEndOfFrame();

        // Shifts saved photos up one slot, oldest first so that none is overwritten before it
        // moves. oldimg5 replaces oldimg6, and so on down to oldimg0 becoming oldimg1, which frees
        // slot 0 for the new photo.
        for (int i = 5; i >= 0; i--)
        {
            string oldfn1 = string.Format(Application.temporaryCachePath + "/oldimg{0}.png", i);
            string oldfn2 = string.Format(Application.temporaryCachePath + "/oldimg{0}.png", i + 1);
            
            if (File.Exists(oldfn1))
            {
                if (File.Exists(oldfn2))
                {
                    File.Delete(oldfn2);
                }
                File.Move(oldfn1, oldfn2);
            }
        }

        SaveTexture(texture, 0);

        yield return new WaitForEndOfFrame();

        // With btn_ok cleared, UpdateScene1 stops recomputing UVs from the markers, so the values
        // carried into Final are the current ones.
        btn_ok = null;

        pos3d = (marker_left_eye.transform.position + marker_right_eye.transform.position) / 2f;

        scl3d = Vector3.one;

        yield return new WaitForEndOfFrame();

        Vector3 pt1 = marker_left_eye.transform.position;
        Vector3 pt2 = marker_right_eye.transform.position;
        pt1.z = pt2.z = 0;
        // Face width relative to the reference: eye distance over 0.524, widened by 5%; e.g.
        // markers 1.048 apart give 2 × 1.05 = 2.1.
        scl3d.x = Vector3.Distance(pt1, pt2) / constant_eye_distance;
        scl3d.x *= 1.05f;

        pt1 = (pt1 + pt2) / 2;
        pt2 = marker_mouth.transform.position;
        pt2.z = 0;

        // Face height: distance from the eye midpoint to the mouth over 0.657, raised by 4.3%.
        scl3d.y = Vector3.Distance(pt1, pt2) / constant_eye_mouth_distance;
        scl3d.y *= 1.043f;

        StartCoroutine(LoadingScreen(SceneManager.LoadSceneAsync("Final")));


        yield return 0;
    }

    public void AcceptPhoto()
    {
        Control.PlayClick();
        StartCoroutine(coAcceptPhoto());
    }

    /// <summary>
    /// Builds a 3:4 thumbnail sprite from a saved slot; a missing file, or one under 64 pixels on
    /// either side, gives null.
    /// </summary>
    public Sprite LoadImage(int id)
    {
        string path = GetImgFile(id);
        Debug.Log("IsExists? : " + path);
        if (File.Exists(path))
        {
            byte[] fileBytes = System.IO.File.ReadAllBytes(path);
            Texture2D tex = new Texture2D(2, 2);
             tex.LoadImage(fileBytes);
            
            float sx = tex.width;
            float sy = tex.height;

            if (sx < 64 || sy < 64) return null;

            float ax = 0;
            float ay = 0;
            float imageAspect = sx / sy;

            float targetAspect = 3f / 4f;

            // Crops to a 3:4 thumbnail centred in the image; e.g. 400x400 (imageAspect = 1) keeps
            // 300x400 with ax = 50.
            if (imageAspect < targetAspect)
            {
                // A tall 300x800 image (aspect 0.375) keeps 300x400 with ay = 200.
                sy = sy / targetAspect;
                sy *= imageAspect;
                ay = (tex.height - sy) / 2f;
            }
            else
            {
                sx = sx * targetAspect;
                sx /= imageAspect;
                ax = (tex.width - sx) / 2f;
            }
			return Sprite.Create(tex, new UnityEngine.Rect(ax, ay, sx, sy), new Vector2(0, 0), 100.0f);
        }
        return null;
    }

    /// <summary>
    /// Slot 3 sets up the texture of StarDay.img directly as a borrowed texture. Slots 0 and 1 load
    /// their file in coLoadImageFromSave, and a missing file does nothing.
    /// </summary>
    public void LoadImageFromSave(int id)
    {
		if (id == 3){
			
			StartCoroutine(SetupTexture(StarDay.img.texture, true));
			return;
		}
        string path = GetImgFile(id);
        if (File.Exists(path))
        {
            processing.SetActive(true);

            
            StartCoroutine(coLoadImageFromSave(id));
        }
    }

    /// <summary>
    /// Waits a tenth of a second around the read and decode steps, spreading the work over several
    /// frames, then hands the decoded texture to SetupTexture.
    /// </summary>
    IEnumerator coLoadImageFromSave(int id)
    {
        string file = GetImgFile(id);

        yield return new WaitForSeconds(0.1f);

        byte[] fileBytes = System.IO.File.ReadAllBytes(file);
        // Starts as 1x1; LoadImage resizes it to the decoded image.
        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);

        yield return new WaitForSeconds(0.1f);
        tex.LoadImage(fileBytes);
        yield return new WaitForSeconds(0.1f);

        StartCoroutine(SetupTexture(tex, true));
        // tex was made here, so the next setup may release it.
        dontdestroyme = false;
		        yield return 0;
    }

    /// <summary>
    /// Last finger position in world space; during a move it is replaced by the delta and then
    /// reset to the new position.
    /// </summary>
    Vector3 touch_prev;

    /// <summary>
    /// One-time setup of the Final scene, gated by refresh. It takes the aspect saved in asp and
    /// derives the face scale from the marker UVs against reference proportions. It then places
    /// every Player object at pos3d with scl3d and the eye angle, and gives every gfxobj renderer
    /// the photo and a face UV matrix.
    /// </summary>
    void UpdateScene2() {
        if (refresh)
        {
            refresh = false;

            aspect = asp;
            texture.wrapMode = TextureWrapMode.Clamp;

            if (gobjs == null)
            {
                float leye_dist = Vector2.Distance(reye, leye);
                scale.x = (leye_dist / face_leyedistance_ary) / aspect.x;

                float lip_dist = (Vector2.Distance(leye, mouth) + Vector2.Distance(reye, mouth)) / 2;
                // Mouth height follows from Pythagoras: the mean eye-to-mouth distance is the
                // hypotenuse and half the eye distance one leg. Example: eyes at (0.4, 0.6) and
                // (0.6, 0.6) with the mouth at (0.5, 0.4) give 0.2236 and 0.1, so the height is
                // 0.2.
                float mouth_height = Mathf.Sqrt(lip_dist * lip_dist - ((leye_dist / 2) * (leye_dist / 2)));
                scale.y = (mouth_height / face_mouthHeight_ary) / aspect.y;

                GameObject[] gs = GameObject.FindGameObjectsWithTag("Player");
                foreach (var g in gs)
                {
                    g.transform.localScale = scl3d;
                    Quaternion qtn = g.transform.localRotation;
                    qtn.eulerAngles = new Vector3(0, 180, -rotation);
                    g.transform.position = pos3d;
                    g.transform.localRotation = qtn;
                }
            }

            // gobjs arrives null from the getimage scene, because UpdateScene1 clears it every
            // frame, so the gfxobj objects are found afresh; any whose name contains Damage is
            // hidden.
            if (gobjs == null)
            {
                gobjs = GameObject.FindGameObjectsWithTag("gfxobj");
                foreach (var g in gobjs)
                {
                    g.GetComponent<Renderer>().sharedMaterial.mainTexture = texture;
                    MtxUpdateFace(g.GetComponent<Renderer>());

                    if (g.name.Contains("Damage")) g.SetActive(false);
                }
            }
            else
            {
                foreach (var g in gobjs)
                {
                    MtxUpdateFace(g.GetComponent<Renderer>());
                }
            }

            timer += Time.deltaTime;
            if (timer > 10f)
                Application.Quit();
        }
    }
	public static ImageLoader Instance;

    /// <summary>
    /// Returns a new texture turned a quarter, with width and height swapped. It reads the width
    /// and height fields, which must match texture, so SetupTexture refreshes them between the two
    /// turns of a 180. Each output row takes one source column: with back true, output (0,0) takes
    /// source (0, height-1), otherwise source (width-1, 0).
    /// </summary>
    Texture2D RotatePixels(bool back)
    {
        Texture2D tex = new Texture2D(height, width, texture.format, false);
        Color[] color = new Color[texture.width * texture.height];

        Color[] pxfrom = texture.GetPixels();

        int index = 0;
        if (back)
        {
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    color[index] = pxfrom[x + ((texture.height - y - 1) * (texture.width))];
                    index++;
                }
            }
        }
        else
        {
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    color[index] = pxfrom[(texture.width - x - 1) + (y * (texture.width))];
                    index++;
                }
            }
        }

        tex.SetPixels(color);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Turns the current texture after the frame ends and sets up the result, so detection and
    /// markers are redone on the turned image.
    /// </summary>
    IEnumerator coRotateTexture(bool back)
    {
        yield return new WaitForEndOfFrame();
        Texture2D nt = RotatePixels(back);

        yield return new WaitForEndOfFrame();
        StartCoroutine( SetupTexture(nt,true));
        // nt is this loader's own texture, so the next setup may release it.
        dontdestroyme = false;
        yield return 0;
    }

    /// <summary>
    /// Resets pan and zoom and shows the busy indicator before the turn.
    /// </summary>
    public void RotateTexture(bool back)
    {
        offset = Vector3.zero;
		globalscale = def_max_globalscale;
        processing.SetActive(true);
        StartCoroutine(coRotateTexture(back));
    }

    /// <summary>
    /// Returns a corrected position for one marker. Ordering rules are soft: a violating marker is
    /// pulled back by 5 × deltaTime of the overlap each frame, e.g. an overlap of 0.2 at 0.02 s per
    /// frame moves it 0.02. The left eye stays 0.1 × globalscale left of the right eye, and both
    /// eyes stay 0.15 × globalscale above the mouth. Ears creep outward and between eye and mouth
    /// height, and eyes and mouth are then clamped to a box.
    /// </summary>
    Vector3 LimitMarkerPositions(Vector3 p, GameObject marker)
    {
        if (marker == marker_left_eye)
        {
            if (p.x + 0.1f * globalscale > marker_right_eye.transform.position.x)
            {
                p.x += (marker_right_eye.transform.position.x - (p.x + 0.1f * globalscale)) * Time.deltaTime * 5f;
            }
        }

        if (marker == marker_right_eye)
        {
            if (p.x - 0.1f * globalscale < marker_left_eye.transform.position.x)
            {
                p.x += (marker_left_eye.transform.position.x - (p.x - 0.1f * globalscale)) * Time.deltaTime * 5f;
            }
        }

        if (marker == marker_left_eye)
        {
            if (p.y - 0.15f * globalscale < marker_mouth.transform.position.y)
            {
                p.y += (marker_mouth.transform.position.y - (p.y - 0.15f * globalscale)) * Time.deltaTime * 5f;
            }
        }
        if (marker == marker_right_eye)
        {
            if (p.y - 0.15f * globalscale < marker_mouth.transform.position.y)
            {
                p.y += (marker_mouth.transform.position.y - (p.y - 0.15f * globalscale)) * Time.deltaTime * 5f;
            }
        }
        // The mouth moves down at a fixed rate while it is within 0.15 × globalscale below either
        // eye.
        if (marker == marker_mouth)
        {
            if (p.y + 0.15f * globalscale > marker_left_eye.transform.position.y || p.y + 0.15f * globalscale > marker_right_eye.transform.position.y)
            {
                p.y -= 0.1f * Time.deltaTime * 5f;
            }
        }

        if (marker == marker_left_ear)
        {
            if (p.x + 0.025f *globalscale > marker_left_eye.transform.position.x)
            {
                p.x -= 0.025f *globalscale * Time.deltaTime *5f;
            }
        }
        if (marker == marker_left_ear)
        {
            if (p.y + 0.005f *globalscale > marker_left_eye.transform.position.y)
            {
                p.y -= 0.005f *globalscale * Time.deltaTime *5f;
            }
        }
        if (marker == marker_left_ear)
        {
            if (p.y - 0.005f *globalscale < marker_mouth.transform.position.y)
            {
                p.y += 0.005f * globalscale * Time.deltaTime * 5f;
            }
        }


        if (marker == marker_right_ear)
        {
            if (p.x - 0.025f * globalscale < marker_right_eye.transform.position.x)
            {
                p.x += 0.025f * globalscale * Time.deltaTime * 5f;
            }
        }
        if (marker == marker_right_ear)
        {
            if (p.y + 0.005f * globalscale > marker_right_eye.transform.position.y)
            {
                p.y -= 0.005f * globalscale * Time.deltaTime * 5f;
            }
        }
        if (marker == marker_right_ear)
        {
            if (p.y - 0.005f * globalscale < marker_mouth.transform.position.y)
            {
                p.y += 0.005f * globalscale * Time.deltaTime * 5f;
            }
        }

        // Ears are exempt from the box.
        if (marker == marker_right_ear || marker == marker_left_ear) return p;

        // The box tests the marker's current position but corrects p; fully zoomed out it spans x
        // from -2.5 to 2.5 and y from -1.5 to 5.6, shrinking in proportion to globalscale.
        if (marker.transform.position.x < -2.5f / def_max_globalscale * globalscale)
            p.x = -2.5f / def_max_globalscale * globalscale + 0.01f;
        if (marker.transform.position.x > 2.5f / def_max_globalscale * globalscale)
            p.x = 2.5f / def_max_globalscale * globalscale - 0.01f;
		if (marker.transform.position.y > 5.6f  / def_max_globalscale * globalscale)
			p.y = 5.6f / def_max_globalscale * globalscale - 0.01f;
        if (marker.transform.position.y < -1.5f / def_max_globalscale * globalscale)
            p.y = -1.5f / def_max_globalscale * globalscale + 0.01f;

        return p;
    }

    /// <summary>
    /// Editing loop of the getimage scene: it zooms, picks and drags markers, pans the photo, and
    /// refreshes the UVs.
    /// </summary>
    void UpdateScene1()
    {
        switch (state)
        {
            case 0:
                if (marker_left_eye.activeInHierarchy)
                {
                    btn_plus.SetActive(false);
                    marker_left_eye.SetActive(false);
                    marker_left_ear.SetActive(false);
                    marker_right_eye.SetActive(false);
                    marker_right_ear.SetActive(false);
                    marker_mouth.SetActive(false);
                }
                break;

            case 1:
                {
                    // Pinch input changes globalscale, which is kept between 2 and the default
                    // size.
                    globalscale += Control.zoom / def_max_globalscale;

					if (globalscale < 2)
						globalscale = 2;
					if (globalscale > def_max_globalscale)
						globalscale = def_max_globalscale;
					

                    if (!marker_left_eye.activeInHierarchy)
                    {
                        btn_plus.SetActive(true);
                        marker_left_eye.SetActive(true);
                        marker_right_eye.SetActive(true);
                        marker_mouth.SetActive(true);
                    }

                    // A second finger or zoom mode cancels any drag and hides google_camera.
                    if (Control.zoom_mode || Input.touchCount > 1)
                    {
                        current_move = null;
                        Control.touching = null;
                        Control.touch_on = false;
                        Control.touch_press = false;
                        Control.touch_rel = false;
                        if (google_camera.activeInHierarchy)
							google_camera.SetActive(false);
						touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch);
                    }
                    if (!Control.touch_on) {
                        current_move = null;
                        Control.touching = null;
                        if (google_camera.activeInHierarchy)
							google_camera.SetActive(false);						
                    }

                    // A new press on the photo picks the nearest marker within 0.1167 ×
                    // globalscale. A later check wins only when strictly closer, so on ties the
                    // eyes beat the mouth and the mouth beats the ears. With no marker in range,
                    // touching stays on this object and the drag pans the photo.
                    if (Control.touch_press && Control.touching == gameObject)
                    {
                        float closestDist = constant_radius_standard_limit * globalscale;
                        Vector3 p = Control.touching_pos;
                        p.z = 0;
                        float d1 = Vector3.Distance(p, marker_left_eye.transform.position);
                        float d2 = Vector3.Distance(p, marker_right_eye.transform.position);
                        float d3 = Vector3.Distance(p, marker_left_ear.transform.position);
                        float d4 = Vector3.Distance(p, marker_right_ear.transform.position);
                        float d5 = Vector3.Distance(p, marker_mouth.transform.position);
                        if (d1 < closestDist){ closestDist = d1; Control.touching = marker_left_eye; }
                        if (d2 < closestDist){ closestDist = d2; Control.touching = marker_right_eye; }
                        if (d5 < closestDist) { closestDist = d5; Control.touching = marker_mouth; }
                        if (d3 < closestDist) { closestDist = d3; Control.touching = marker_left_ear; }
                        if (d4 < closestDist) { closestDist = d4; Control.touching = marker_right_ear; }
                        if (Control.touching == marker_left_eye || Control.touching == marker_left_ear ||
                            Control.touching == marker_right_eye || Control.touching == marker_right_ear ||
                            Control.touching == marker_mouth)
                            google_camera.SetActive(true);
						touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch);
						current_move = Control.touching;
                    }
                    if (current_move != null && Control.touch_on) {
                        // Panning: the world-space finger delta divided by this object's size
                        // becomes a UV offset.
                        if (current_move == gameObject)
                        {
                            touch_prev = Camera.main.ScreenToWorldPoint(Control.touch) - touch_prev;
                            if (current_move == gameObject && Control.touch_on) {
                                offset.x += touch_prev.x / transform.localScale.x;
                                offset.y += touch_prev.y / transform.localScale.y;
                            }
                            else if ((current_move != null && current_move != gameObject)) {
                                Vector3 p = current_move.transform.position;
                                p.z = 0;
                                current_move.transform.position = p;
                                google_camera.SetActive(false);
                                current_move = null;
                            }
							touch_prev = Camera.main.ScreenToWorldPoint (Control.touch);
                        }
                        else
                        {
							// Marker drag: the GUI-camera delta moves the marker, the limits
							// apply, and google_camera follows at its own depth.
							touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch) - touch_prev;
							Vector3 p = current_move.transform.position;
                            p.x += touch_prev.x;
                            p.y += touch_prev.y;
                            p = LimitMarkerPositions(p, current_move);
                            Vector3 p2 = p;
                            p2.z = google_camera.transform.position.z;
                            google_camera.transform.position = p2;
                            current_move.transform.position = p;
							touch_prev = Control.GUICam.ScreenToWorldPoint (Control.touch);
                        }
                    }        
                    else current_move = null;

                    // Limits also run every frame on all markers, so the soft rules keep pulling
                    // even when nothing is dragged.
                    marker_left_eye.transform.position = LimitMarkerPositions(marker_left_eye.transform.position, marker_left_eye);
                    marker_right_eye.transform.position = LimitMarkerPositions(marker_right_eye.transform.position, marker_right_eye);
                    marker_left_ear.transform.position = LimitMarkerPositions(marker_left_ear.transform.position, marker_left_ear);
                    marker_right_ear.transform.position = LimitMarkerPositions(marker_right_ear.transform.position, marker_right_ear);
                    marker_mouth.transform.position = LimitMarkerPositions(marker_mouth.transform.position, marker_mouth);
                }
                break;
        }


        // Eye angle in degrees; a right eye 1 unit right of and 1 unit above the left eye gives
        // 45. All markers are turned to it, and the face matrix uses it.
        rotation = Mathf.Atan2(marker_right_eye.transform.position.y - marker_left_eye.transform.position.y,
            marker_right_eye.transform.position.x - marker_left_eye.transform.position.x) * Mathf.Rad2Deg;
        marker_left_eye.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        marker_left_ear.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        marker_right_eye.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        marker_right_ear.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        marker_mouth.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        // Only while a photo is set up (btn_ok shown) are the markers turned back into UVs and the
        // background matrix and asp refreshed for Final.
        if (btn_ok && btn_ok.activeInHierarchy) {
            GetComponent<Renderer>().sharedMaterial.mainTexture = texture;

            leye = ConvertWorldToUV(marker_left_eye);
            reye = ConvertWorldToUV(marker_right_eye);
            mouth = ConvertWorldToUV(marker_mouth);

            lEar = ConvertWorldToUV(marker_left_ear);
            rEar = ConvertWorldToUV(marker_right_ear);

            MtxUpdateBG(GetComponent<Renderer>());
            asp = aspect;
        }

        // Cleared every frame so UpdateScene2 finds the gfxobj objects anew.
        gobjs = null;
    }

    /// <summary>
    /// Nothing runs while the webcam shooter is open; otherwise the camera follows the zoom and the
    /// scene name picks the loop.
    /// </summary>
    void Update() {

        if (webcam != null && webcam.activeInHierarchy) return;

		Camera.main.orthographicSize = globalscale;

        switch (SceneManager.GetActiveScene().name)
        {
            case "getimage":
                UpdateScene1();
                break;

            case "Final":
                UpdateScene2();
                break;
        }
    }

    /// <summary>
    /// Placement for Player objects in Final: the eye midpoint and the face scale computed by
    /// coAcceptPhoto.
    /// </summary>
    public Vector3 pos3d, scl3d;

    /// <summary>
    /// Reference proportions: eye and eye-to-mouth distances in world units for scl3d, the same in
    /// UVs for scale in UpdateScene2, and the pick radius per unit of zoom.
    /// </summary>
    const float constant_eye_distance = 0.524f;
    const float constant_eye_mouth_distance = 0.657f;
    const float face_leyedistance_ary = 0.17193122f;
    const float face_mouthHeight_ary = 0.1635514f;
    const float constant_radius_standard_limit = 0.11666667f;

    /// <summary>
    /// Entering getimage deactivates the kept object; OnBack and updateTexture activate it again.
    /// </summary>
    public void OnLevelWasLoaded(int level)
    {
        if (SceneManager.GetActiveScene().name == "getimage")
        {
            Instance.gameObject.SetActive(false);
            return;
        }
    }

    public void OnBack()
    {
        Control.PlayClick();
        PhotoLoader.isNeedPhotoLoader = true;
        gameObject.SetActive(true);
        StartCoroutine(LoadingScreen(SceneManager.LoadSceneAsync("Final")));
    }

    /// <summary>
    /// Keeps the busy indicator on until the load completes, checking that the indicator still
    /// exists first.
    /// </summary>
    IEnumerator LoadingScreen(AsyncOperation async)
    {
        processing.SetActive(true);
        while (!async.isDone)              
            yield return 0;
        if (processing != null)
            processing.SetActive(false);
    }

    /// <summary>
    /// Sets up a clone of the static editedTexture with pan and zoom reset.
    /// </summary>
    public void updateTexture()
    {
        offset = Vector3.zero;
		globalscale = def_max_globalscale;
        gameObject.SetActive(true);

        StartCoroutine(SetupTexture(editedTexture, false));
    }

    /// <summary>
    /// Set in Awake and cleared by the first UpdateScene2, so the Final setup runs once per object.
    /// </summary>
    bool refresh;
    /// <summary>
    /// Aspect captured in getimage for use in Final.
    /// </summary>
    Vector2 asp;

    float timer;


    GameObject[] gobjs;
    /// <summary>
    /// Object being dragged: a marker, this object for panning, or null.
    /// </summary>
    GameObject current_move;
    /// <summary>
    /// True when texture is borrowed from a caller and must not be destroyed by the next setup.
    /// </summary>
    bool dontdestroyme = false;

    public GameObject noFaceDetectionPopup;
    public GameObject manyFaceDetectionPopup;
    public static Texture2D editedTexture;
}
