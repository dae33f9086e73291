/*
 * Runs the face-fitting flow of the getimage scene end to end. Load puts a photo in the static
 * ImageLoader.editedTexture before the scene loads, and Ready then waits for the mouth marker to
 * show and the processing overlay to hide. The first test checks the detected crop, its
 * transparent border, the marker positions, the head fitted in the Final scene and the share
 * camera. The other two tests start from Faceless, a gradient photo with no face, whose five
 * markers are placed by hand. They exercise rotation, going back, marker dragging, panning and
 * pinch zoom.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Obj = UnityEngine.Object;

public class FaceTests : GameTest
{
    /// <summary>
    /// Red rises with x and green with y, so every pixel has its own colour and a turned or cropped
    /// pixel can be matched to its source; the tests expect no face to be found in it.
    /// </summary>
    static Texture2D Grad(int w, int h)
    {
        var t = new Texture2D(w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) t.SetPixel(x, y, new Color(x / (float)w, y / (float)h, 0.5f));
        return t;
    }

    /// <summary>
    /// Compares by the length of the difference vector rather than per component, and puts both
    /// vectors in the failure message.
    /// </summary>
    static void Near(Vector3 a, Vector3 b, float tol = 1e-3f) => Assert.True((a - b).magnitude < tol, a + " != " + b);

    /// <summary>
    /// editedTexture is static and must be set before LoadScene so the photo is already in place
    /// when the getimage scene starts.
    /// </summary>
    static ImageLoader Load(Texture2D tex)
    {
        ImageLoader.editedTexture = tex;
        LoadScene("getimage");
        return ImageLoader.Instance;
    }

    /// <summary>
    /// Both conditions must hold: the mouth marker shown and the processing overlay hidden.
    /// </summary>
    static bool Ready(ImageLoader l) => l.marker_mouth.activeSelf && !l.processing.activeSelf;

    // The astronaut face is cropped, markers placed on the eyes and the mouth, accepted and fitted on the head.
    [Fact]
    public void FaceIsCroppedMarkedAcceptedAndFittedOnTheHead()
    {
        // LoadImage replaces the 2 by 2 placeholder size with the size of the photo file.
        var src = new Texture2D(2, 2);
        src.LoadImage(File.ReadAllBytes(Photo));
        string cache = Application.temporaryCachePath;
        Directory.CreateDirectory(cache);
        // Seeds oldimg0 to oldimg6 holding "old0" to "old6". After the accept, the asserts below
        // expect each file shifted up one slot and a new PNG in slot 0.
        for (int i = 0; i < 7; i++) File.WriteAllText(cache + "/oldimg" + i + ".png", "old" + i);
        var l = Load(src);
        // Allows up to 30 seconds for detection on the real photo.
        Assert.True(Host.RunUntil(() => Ready(l), 30));
        Assert.False(l.noFaceDetectionPopup.activeSelf);
        var crop = ImageLoader.editedTexture;
        Assert.Equal((600, 859), (crop.width, crop.height));
        float diff = 0;
        // Samples an 11 by 10 grid, with py from 20 to 820 in steps of 80 and px from 20 to 560 in
        // steps of 60; that makes 110 points, the divisor used below.
        for (int py = 20; py < 859; py += 80) for (int px = 20; px < 600; px += 60)
        {
            // The crop is expected to be the source rectangle at (136, 272), 176 wide and 252
            // tall, stretched to 600 by 859. For example px 300 maps to source x 136 + 52800 / 600
            // = 224, with integer division.
            Color a = crop.GetPixel(px, py), b = src.GetPixel(136 + px * 176 / 600, 272 + py * 252 / 859);
            diff += Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b);
        }
        // Requires the mean per-sample sum of the three channel differences to stay under 0.2.
        Assert.True(diff / 110 < 0.2f, "crop differs " + diff / 110);
        Assert.Equal((600, 859), (l.width, l.height));
        // The x component holds height over width and y is 1, the same layout as the (1.5, 1)
        // expected for a 320 by 480 photo.
        Assert.Equal(new Vector2(859 / 600f, 1), l.aspect);
        // The edge pixels at x 1 and at the top row y 858 are expected fully transparent, while
        // the centre stays opaque.
        Assert.Equal(0, l.texture.GetPixel(1, 400).a);
        Assert.Equal(0, l.texture.GetPixel(300, 858).a);
        Assert.Equal(1, l.texture.GetPixel(300, 400).a);

        // Each marker stands on its feature of the crop (pixels, y from the top).
        Vector2 Px(GameObject m)
        {
            var d = m.transform.position - l.transform.position;
            // Dividing the world offset by localScale and multiplying by aspect gives a fraction
            // of the image about its centre. Adding 0.5 moves the origin to a corner, and y is
            // flipped so it counts down from the top.
            return new Vector2((d.x / l.transform.localScale.x * l.aspect.x + 0.5f) * 600, (0.5f - d.y / l.transform.localScale.y * l.aspect.y) * 859);
        }
        // A marker passes when it lies within 15 crop pixels of the expected point.
        void On(GameObject m, float x, float y) => Assert.True((Px(m) - new Vector2(x, y)).magnitude < 15, m.name + " at " + Px(m));
        On(l.marker_left_eye, 229, 388);
        On(l.marker_right_eye, 379, 395);
        On(l.marker_mouth, 295, 536);
        Vector3 le = l.marker_left_eye.transform.position, re = l.marker_right_eye.transform.position, mo;
        // Each ear marker is expected 1 unit outward from its eye and 0.7 below it.
        Near(le + new Vector3(-1, -0.7f), l.marker_left_ear.transform.position);
        Near(re + new Vector3(1, -0.7f), l.marker_right_ear.transform.position);

        // Replaces the detected markers with fixed points so the derived values are exact. The
        // eyes are 2 apart with the right one 0.2 higher, giving a midpoint of (0, 2.1), and the
        // mouth sits 1.6 below that midpoint.
        le = new Vector3(-1, 2); re = new Vector3(1, 2.2f); mo = new Vector3(0, 0.5f);
        l.marker_left_eye.transform.position = le; l.marker_right_eye.transform.position = re; l.marker_mouth.transform.position = mo;
        // globalscale 3 later sets the share camera size: 3 / 6 * 6.75 / 2 = 1.6875.
        l.globalscale = 3;
        l.AcceptPhoto();
        var heads = new GameObject[0];
        // heads is assigned inside the condition so the array found on the passing poll is kept
        // for the checks below.
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "Final" && (heads = GameObject.FindGameObjectsWithTag("Player")).Length > 0
            && heads[0].transform.localScale == l.scl3d, 5));
        Assert.Equal("old0", File.ReadAllText(cache + "/oldimg1.png"));
        Assert.Equal("old5", File.ReadAllText(cache + "/oldimg6.png"));
        var saved = new Texture2D(2, 2);
        Assert.True(saved.LoadImage(File.ReadAllBytes(cache + "/oldimg0.png")));
        Assert.Equal((600, 859), (saved.width, saved.height));
        var mid = (le + re) / 2;
        Near(mid, l.pos3d);
        // With these markers the eye distance is sqrt(4.04) ≈ 2.010, so x ≈ 2.010 / 0.524 * 1.05 ≈
        // 4.028, and y = 1.6 / 0.657 * 1.043 ≈ 2.540.
        Near(new Vector3(Vector3.Distance(le, re) / 0.524f * 1.05f, Vector3.Distance(mid, mo) / 0.657f * 1.043f, 1), l.scl3d);
        // atan2(0.2, 2) ≈ 5.71 degrees, the tilt of the eye line.
        float rot = Mathf.Atan2(re.y - le.y, re.x - le.x) * Mathf.Rad2Deg;
        Assert.Equal(rot, l.rotation, 3);

        var head = heads[0].transform;
        Near(l.pos3d, head.position);
        // The head faces backwards (y 180) and is tilted by minus rot about z. The modulo keeps z
        // at 0 rather than 360 when rot is 0.
        Near(new Vector3(0, 180, (360 - rot) % 360), head.localRotation.eulerAngles, 0.01f);
        // Includes inactive children. Exactly one of the four gfxobj renderers, the one without
        // "Damage" in its name, is expected active, which the Single call below relies on.
        var gfx = head.GetComponentsInChildren<Renderer>(true).Where(g => g.tag == "gfxobj").ToArray();
        Assert.Equal(4, gfx.Length);
        foreach (var g in gfx) Assert.Equal(!g.name.Contains("Damage"), g.gameObject.activeSelf);
        var face = gfx.Single(g => g.gameObject.activeSelf).sharedMaterial;
        Assert.Same(l.texture, face.mainTexture);
        var m = face.GetMatrix("_TextureRotation");
        // The length of the matrix's first column must equal scale.x times (aspect.x + 0.1), its
        // angle must equal rot, and the length of the second column must equal scale.y times
        // aspect.y.
        Assert.Equal(l.scale.x * (l.aspect.x + 0.1f), new Vector2(m.m00, m.m10).magnitude, 3);
        Assert.Equal(rot, Mathf.Atan2(-m.m10, -m.m00) * Mathf.Rad2Deg, 2);
        Assert.Equal(l.scale.y * l.aspect.y, new Vector2(m.m01, m.m11).magnitude, 3);

        var top = GameObject.Find("OverlayTop").transform;
        // OverlayTop and OverlayBottom sit 8.375 (16.75 / 2) above and below y 2, at z -2.
        Near(new Vector3(0, 2 + 16.75f / 2, -2), top.position);
        Near(new Vector3(0, 2 - 16.75f / 2, -2), GameObject.Find("OverlayBottom").transform.position);
        Run(1.1f);
        Assert.Equal(new Vector3(0.5f, 0.5f, 1), top.parent.localScale);
        var share = Fight.Instance.btn_share;
        CustomAdvert.instance.connection_failed = false;
        Fight.Instance.ClickSave();
        Run(0.1f);
        var shareImage = Obj.FindObjectOfType<NormalShareImage>().transform;
        var cam = shareImage.parent.GetComponent<Camera>();
        // With globalscale 3 the share camera's orthographic size is 1.6875. The camera is
        // expected at (-1.6875, 0.84375) and the share image at (-3.375, 2).
        Assert.Equal(3f / 6 * 6.75f / 2, cam.orthographicSize, 4);
        Near(new Vector3(-cam.orthographicSize, cam.orthographicSize / 2), (Vector2)cam.transform.position);
        Near(new Vector3(-2 * cam.orthographicSize, 2), (Vector2)shareImage.position);
        Assert.Equal(l.transform.localScale, shareImage.localScale);
        var lk = share.bubble.GetComponent<ModelLock>();
        // Once shown, the share bubble is expected to follow the save button's position plus the
        // ModelLock offset.
        lk.offset = new Vector3(1, 2, 0);
        share.bubble.SetActive(true);
        Run(0.1f);
        Near(Fight.Instance.saveBtn.transform.position + lk.offset, share.bubble.transform.position);
    }

    static ImageLoader Faceless()
    {
        // A 320 by 480 gradient: the no-face popup must be up right after the scene loads.
        var l = Load(Grad(320, 480));
        Assert.True(l.noFaceDetectionPopup.activeSelf);
        var pos = new[] { new Vector3(-1, 2), new Vector3(1, 2), new Vector3(-2, 1), new Vector3(2, 1), new Vector3(0, 0.5f) };
        var ms = new[] { l.marker_left_eye, l.marker_right_eye, l.marker_left_ear, l.marker_right_ear, l.marker_mouth };
        for (int i = 0; i < 5; i++) ms[i].transform.position = pos[i];
        // updateTexture is called after the markers are moved, and each marker must still be
        // within 1e-3 of where it was put once processing ends.
        l.updateTexture();
        Assert.True(Host.RunUntil(() => Ready(l), 5));
        for (int i = 0; i < 5; i++) Near(pos[i], ms[i].transform.position);
        return l;
    }

    /// <summary>
    /// Each call replaces all touches; the world points are turned into screen points through the
    /// main camera.
    /// </summary>
    static void Touch(params Vector3[] at) => Input.SetTouches(Array.ConvertAll(at, p => new Touch { position = Camera.main.WorldToScreenPoint(p) }));

    // Without a face: popup, markers kept, photo turned 90 degrees, back to "Final".
    [Fact]
    public void NoFaceKeepsMarkersRotatesAndGoesBack()
    {
        var l = Faceless();
        Assert.Equal(new Vector2(1.5f, 1), l.aspect);
        var before = l.texture.GetPixels();
        l.RotateTexture(false);
        // The wait ends when the width has swapped to 480 and processing is finished.
        Assert.True(Host.RunUntil(() => l.width == 480 && !l.processing.activeSelf, 5));
        Assert.Equal((480, 320), (l.texture.width, l.height));
        // GetPixels is row-major, so index 269 + 100 * 320 is source pixel (269, 100). The turned
        // pixel (100, 50) is expected to come from source x 319 - 50 and source y 100.
        Assert.Equal(before[269 + 100 * 320], l.texture.GetPixel(100, 50));
        Assert.Equal(new Vector2(1, 1.5f), l.aspect);
        var turned = l.texture;
        l.RotateTexture(true);
        Assert.True(Host.RunUntil(() => l.width == 320 && !l.processing.activeSelf, 5));
        // Uses == rather than Assert.Null because a destroyed engine object compares equal to null
        // while the reference is still set.
        Assert.True(turned == null);
        // Cleared first so that the assert after OnBack shows that OnBack set the flag.
        PhotoLoader.isNeedPhotoLoader = false;
        l.OnBack();
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "Final", 2));
        Assert.True(PhotoLoader.isNeedPhotoLoader);
    }

    // A marker dragged by touch stops at the view bound; the photo pans; pinch zoom stays in 2..6; the crop's back button goes to the menu.
    [Fact]
    public void MarkersDragWithinLimitsPhotoPansAndZooms()
    {
        var l = Faceless();
        Run(1f);
        // A touch on the mouth marker picks it up. google_camera is expected shown while dragging
        // and hidden again once the touches are cleared.
        Touch(new Vector3(0, 0.5f));
        Run(0.1f);
        Assert.True(l.google_camera.activeSelf);
        Touch(new Vector3(-1, 0.5f));
        Run(0.1f);
        Near(new Vector3(-1, 0.5f), l.marker_mouth.transform.position, 0.01f);
        Touch(new Vector3(-3, 0.5f));
        Run(0.1f);
        // Dragging to x -3 is expected to stop at -2.49.
        Near(new Vector3(-2.49f, 0.5f), l.marker_mouth.transform.position, 0.01f);
        Input.SetTouches();
        Run(0.1f);
        Assert.False(l.google_camera.activeSelf);
        // A touch away from the markers pans instead. Moving it by 0.5 world units gives an offset
        // of 0.5 / 6.75, and the eye marker does not move.
        Touch(new Vector3(2, 4));
        Run(0.1f);
        Touch(new Vector3(2.5f, 4));
        Run(0.1f);
        Near(new Vector3(0.5f / 6.75f, 0), l.offset);
        Near(new Vector3(-1, 2), l.marker_left_eye.transform.position);
        Vector2 c = Camera.main.WorldToScreenPoint(Vector3.zero);
        // The first finger stays on the screen point of the world origin and the second finger
        // sits 300 px right of it. Since the previous gap is 300 minus d, a positive d spreads the
        // fingers and a negative d closes them.
        void Pinch(float d) => Input.SetTouches(new Touch { position = c }, new Touch { position = c + new Vector2(300, 0), deltaPosition = new Vector2(d, 0) });
        // Held touches keep applying each frame. globalscale reads 5.5 after one 0.03 s tick and
        // settles at the lower bound 2; closing the fingers raises it to the upper bound 6, which
        // the camera size follows.
        Pinch(64.8f);
        PlayerLoop.Tick(0.03f);
        Assert.Equal(5.5f, l.globalscale, 3);
        Run(0.4f);
        Assert.Equal(2, l.globalscale);
        Pinch(-280);
        Run(0.2f);
        Assert.Equal(6, l.globalscale);
        Assert.Equal(6, Camera.main.orthographicSize);
        Obj.FindObjectOfType<DetectFaceCasscade>().OnBackButton();
        Run(0.1f);
        Assert.Equal("title", Host.ActiveScene);
    }
}
