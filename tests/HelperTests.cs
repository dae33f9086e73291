/*
 * Tests small components one at a time. Each test builds bare GameObjects, adds a component,
 * advances time with PlayerLoop.Tick or Run, and compares the results with values worked out from
 * the elapsed time. The groups are motion helpers, render helpers (sort layers, render queues,
 * copying settings between hierarchies, mesh morphing), helpers that react to being enabled, and
 * the curve and texture resampling utilities.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HelperTests : GameTest
{
    /// <summary>
    /// The object is named after the component type, and its scale is set before any tick so
    /// helpers that read the scale start from it.
    /// </summary>
    static T Make<T>(Vector3 scale) where T : Component
    {
        var t = new GameObject(typeof(T).Name).AddComponent<T>();
        t.transform.localScale = scale;
        return t;
    }

    [Fact]
    public void MotionHelpersFollowTheirFormulas()
    {
        // The screen width feeds AutoResizer's expected y scale below: 7 * 1440 / 1920 / 0.5625 ≈
        // 9.333.
        Device.ScreenWidth = 1440;
        var cam = Host.Make("cam", null, "MainCamera", typeof(Camera)).GetComponent<Camera>();
        cam.orthographicSize = 3;
        var auto = Make<AutoResizer>(Vector3.one);
        var desc = Make<Descaler>(Vector3.one * 2);
        var spin = Make<Spinner>(Vector3.one);
        var ringGo = new GameObject("ring", typeof(SpriteRenderer));
        var ring = ringGo.AddComponent<RingAnm>();
        ring.scl_start = 1; ring.scl_end = 2;
        var slideGo = new GameObject("slide");
        slideGo.transform.localPosition = new Vector3(0, 50, 0);
        var slide = slideGo.AddComponent<SlideIn>();
        // SlideIn moves the object 1000 below its set position as soon as it is added. It is
        // expected halfway back (-450) after 0.05 s and home at 50 by 0.25 s.
        Assert.Equal(-950f, slide.transform.localPosition.y, 3);
        var tap = Make<TapEffect>(Vector3.one);
        var sparkGo = new GameObject("spark", typeof(Image));
        var spark = sparkGo.AddComponent<Spark>();
        PlayerLoop.Tick(0.05f);
        Assert.Equal(-450f, slide.transform.localPosition.y, 3);
        // The expected TapEffect x scale is 1 + 1/30 after the first tick and 1 + cos(0.2) / 30 ≈
        // 1.0327 after the second.
        Assert.Equal(1 + 1 / 30f, tap.transform.localScale.x, 4);
        PlayerLoop.Tick(0.2f);
        Assert.Equal(50f, slide.transform.localPosition.y, 3);
        Assert.Equal(1 + Mathf.Cos(0.2f) / 30f, tap.transform.localScale.x, 4);
        Assert.Equal(7 * 1440 / 1920f / 0.5625f, auto.transform.localScale.y, 3);
        // The Descaler was created at scale 2, yet its z scale is expected to be 1.
        Assert.Equal(1f, desc.transform.localScale.z, 4);
        // Both spin and ring checks are taken after 0.25 s in total.
        Assert.Equal(315f, spin.transform.localRotation.eulerAngles.z, 2);
        // The ring is a quarter of the way from scl_start 1 to scl_end 2, with alpha 1 - 0.25.
        Assert.Equal(1.25f, ring.transform.localScale.x, 3);
        Assert.Equal(0.75f, ringGo.GetComponent<SpriteRenderer>().color.a, 3);
        bool faded = false;
        // Over 60 ticks of 0.1 s, the spark's scale must equal sin(2π · alpha) on every tick, and
        // the alpha must drop below 0.5 at least once.
        for (int i = 0; i < 60; i++)
        {
            PlayerLoop.Tick(0.1f);
            float a = sparkGo.GetComponent<Image>().color.a;
            faded |= a < 0.5f;
            Assert.Equal(Mathf.Sin(Mathf.PI * 2 * a), spark.transform.localScale.x, 3);
        }
        Assert.True(faded);
    }

    [Fact]
    public void RenderHelpersSetLayersQueuesAndMeshes()
    {
        Material Mat() => new Material(Shader.Find("Unlit/Transparent"));
        var root = new GameObject("root", typeof(MeshRenderer));
        var child = new GameObject("child", typeof(MeshRenderer));
        child.transform.SetParent(root.transform, false);
        foreach (var r in root.GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = Mat();
        // ForceSortLayer on the root also reaches the child renderer. With layerorder 5, every
        // shared material's queue is expected to be 1005.
        var fsl = root.AddComponent<ForceSortLayer>();
        fsl.layerorder = 5; fsl.sortLayer = "Front";

        var rq = new GameObject("rq", typeof(SkinnedMeshRenderer));
        // The object is inactive while the setter is added, so renderQueueIndex is set before the
        // component is enabled.
        rq.SetActive(false);
        var shared = rq.GetComponent<Renderer>().sharedMaterial = Mat();
        rq.AddComponent<Misc.RenderQueueSetter>().renderQueueIndex = 2500;
        rq.SetActive(true);
        // Reading .material makes a per-renderer material copy, so the shared material is checked
        // on its own and must keep 2000.
        Assert.Equal(2500, rq.GetComponent<Renderer>().material.renderQueue);
        Assert.Equal(2000, shared.renderQueue);

        // CopySettings pairs children by name. A exists in both source and dest, so its sort
        // order, materials, tag and inactive state are copied; B exists only in dest and is
        // expected to be renamed "*B"; C exists in both.
        var src = new GameObject("src");
        var dst = new GameObject("dst");
        var a = new GameObject("A", typeof(MeshRenderer));
        a.transform.SetParent(src.transform, false);
        a.AddComponent<ForceSortLayer>().layerorder = 7;
        a.GetComponent<Renderer>().sharedMaterials = new[] { Mat(), Mat() };
        a.tag = "Player";
        a.SetActive(false);
        new GameObject("C", typeof(MeshRenderer)).transform.SetParent(src.transform, false);
        new GameObject("C").transform.SetParent(dst.transform, false);
        var a2 = new GameObject("A", typeof(MeshRenderer));
        var b2 = new GameObject("B");
        a2.transform.SetParent(dst.transform, false);
        b2.transform.SetParent(dst.transform, false);
        var cs = dst.AddComponent<CopySettings>();
        cs.source = src; cs.dest = dst; cs.setup = true;

        // Vertex 0 starts at y -1 and vertex 1 at y 0.
        var mesh = new Mesh { vertices = new[] { new Vector3(0, -1, 2), new Vector3(1, 0, 0) } };
        var mf = new GameObject("morph", typeof(MeshFilter)).GetComponent<MeshFilter>();
        mf.sharedMesh = mesh;
        mf.gameObject.AddComponent<MorphAnim>();

        PlayerLoop.Tick(0.3f);
        foreach (var r in root.GetComponentsInChildren<Renderer>(true))
        {
            Assert.Equal("Front", r.sortingLayerName);
            Assert.Equal(5, r.sortingOrder);
            Assert.Equal(1005, r.sharedMaterial.renderQueue);
        }
        // setup is expected to be cleared once the copy has run.
        Assert.False(cs.setup);
        Assert.Equal("*B", b2.name);
        Assert.Equal(7, a2.GetComponent<ForceSortLayer>().layerorder);
        // The materials are shared, not duplicated: dest's second material is the same instance as
        // the source's.
        Assert.Same(a.GetComponent<Renderer>().sharedMaterials[1], a2.GetComponent<Renderer>().sharedMaterials[1]);
        Assert.True(a2.CompareTag("Player") && !a2.activeSelf);
        var v = mf.sharedMesh.vertices;
        // MorphAnim is expected to work on a copy of the mesh. The copy's vertex 0 follows -2 +
        // cos(2 · PingPong(t, 1)), vertex 1 stays at 0, and the original mesh keeps -1.
        Assert.NotSame(mesh, mf.sharedMesh);
        Assert.Equal(-2 + Mathf.Cos(2 * Mathf.PingPong(Time.time, 1)), v[0].y, 4);
        Assert.Equal(0f, v[1].y);
        Assert.Equal(-1f, mesh.vertices[0].y);
    }

    [Fact]
    public void SceneHelpersReactToEnable()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        var audio = Camera.main.GetComponent<AudioSource>();
        int clicks = audio.OneShotCount;
        var go = new GameObject("click");
        // Adding both components while inactive means fightScr is already set when enabling
        // triggers them. Two one-shot sounds, an open share button and one of the three popups are
        // expected.
        go.SetActive(false);
        go.AddComponent<PlayClickOnEnable>();
        go.AddComponent<StampPutController>().fightScr = f;
        go.SetActive(true);
        Assert.Equal(clicks + 2, audio.OneShotCount);
        Assert.True(f.btn_share.open && (f.popup_pop1.activeSelf || f.popup_pop2.activeSelf || f.popup_pop3.activeSelf));

        // The progress object is expected shown only while its monitor is active, or while inshare
        // is set. Showing popup_sharebonus hides it again.
        var mon = new GameObject("mon").AddComponent<ProgressMonitor>();
        mon.progress = new GameObject("progress");
        mon.monitors = new[] { new GameObject("m") };
        mon.monitors[0].SetActive(false);
        Run(0.1f);
        Assert.False(mon.progress.activeSelf);
        mon.monitors[0].SetActive(true);
        Run(0.1f);
        Assert.True(mon.progress.activeSelf);
        mon.monitors[0].SetActive(false);
        ProgressMonitor.inshare = true;
        Run(0.1f);
        Assert.True(mon.progress.activeSelf);
        f.btn_share.popup_sharebonus.SetActive(true);
        Run(0.1f);
        Assert.False(mon.progress.activeSelf);

        // With 512 MB of memory the sd sprite is expected.
        Device.SystemMemoryMB = 512;
        Sprite Spr() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        var sd = Spr();
        Resources.Register("ui/sd", sd);
        Resources.Register("ui/hd", Spr());
        var resGo = new GameObject("res", typeof(Image));
        resGo.SetActive(false);
        var loader = resGo.AddComponent<TextureFromResLoader>();
        // The loader's fields are private, so they are set through reflection before the object is
        // enabled.
        void Set(string n, object val) => typeof(TextureFromResLoader).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loader, val);
        Set("img", resGo.GetComponent<Image>()); Set("sdPath", "ui/sd"); Set("hdPath", "ui/hd");
        resGo.SetActive(true);
        Assert.Same(sd, resGo.GetComponent<Image>().sprite);
        // Disabling the object clears the image's sprite.
        resGo.SetActive(false);
        Assert.Null(resGo.GetComponent<Image>().sprite);
    }

    [Fact]
    public void CurveAndTextureResamplingMatchTheirMath()
    {
        var pts = new[] { Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0) };
        // Three points with the value 2 give 6 curve points, ending on the last input point. With
        // 0.2 the second point is expected at (1, 1, 0).
        var c = Curver.MakeSmoothCurve(pts, 2);
        Assert.Equal(6, c.Length);
        Assert.True((c[1] - new Vector3(0.4f, 0.64f, 0)).magnitude < 1e-4f);
        Assert.Equal(pts[2], c[5]);
        Assert.True((Curver.MakeSmoothCurve(pts, 0.2f)[1] - new Vector3(1, 1, 0)).magnitude < 1e-4f);

        // Red is x / 4 and green is y / 4, so every resampled value can be traced back to its
        // source column and row.
        var tex = new Texture2D(4, 4);
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 4; x++) tex.SetPixel(x, y, new Color(x / 4f, y / 4f, 0, 1));
        tex.Apply();
        var near = ResizeTexture.ResizeSourceTexture(tex, ImageFilterMode.Nearest, 3, 3);
        var bil = ResizeTexture.ResizeSourceTexture(tex, ImageFilterMode.Biliner, 3, 3);
        var avg = ResizeTexture.ResizeSourceTexture(tex, ImageFilterMode.Average, 2, 2);
        Assert.Equal(3, near.width);
        // Nearest pixel (2, 1) of the 3 by 3 result is expected to read source column 3 (0.75) and
        // row 1 (0.25). Bilinear gives 2/3 and 1/3.
        Assert.Equal(0.75f, near.GetPixel(2, 1).r, 2);
        Assert.Equal(0.25f, near.GetPixel(2, 1).g, 2);
        Assert.Equal(2 / 3f, bil.GetPixel(2, 1).r, 2);
        Assert.Equal(1 / 3f, bil.GetPixel(2, 1).g, 2);
        Assert.Equal(0f, avg.GetPixel(0, 0).r, 2);
        // 0.375 is the mean of source rows 1 and 2 (0.25 and 0.5).
        Assert.Equal(0.375f, avg.GetPixel(1, 1).g, 2);
        // Upscaling must not read past the edge: the last column and row stay at 0.75.
        Assert.Equal(0.75f, ResizeTexture.ResizeSourceTexture(tex, ImageFilterMode.Nearest, 9, 9).GetPixel(8, 8).r, 2);
        Assert.Equal(0.75f, ResizeTexture.ResizeSourceTexture(tex, ImageFilterMode.Biliner, 8, 8).GetPixel(7, 7).g, 2);

        var scaled = TextureScaler.scaled(tex, 2, 2);
        // scaled must leave no render texture active and keep the gradient order. scale resizes
        // tex in place to 8 by 8 with opaque pixels.
        Assert.True(RenderTexture.active == null);
        Assert.Equal(2, scaled.width);
        Assert.True(scaled.GetPixel(0, 0).r < scaled.GetPixel(1, 0).r);
        Assert.True(scaled.GetPixel(0, 0).g < scaled.GetPixel(0, 1).g);
        TextureScaler.scale(tex, 8, 8);
        Assert.Equal(8, tex.height);
        Assert.Equal(1f, tex.GetPixel(3, 3).a, 2);
    }
}
