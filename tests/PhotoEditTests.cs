/*
 * Drives EditToolOld, the photo framing editor of the getimage scene. Open sets the static IsShare
 * flag and the photo before loading the scene. The tests move corner handles with DragPoint, move
 * or scale the mask with MoveOrScale, cut, rotate and cancel, and hand the framed pixels to
 * ImageLoader with EndEdit. Outside share mode large photos are shrunk first, and MergeTwoPhoto
 * lays two photos side by side.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PhotoEditTests : GameTest
{
    static Texture2D Grad(int w, int h)
    {
        var t = new Texture2D(w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) t.SetPixel(x, y, new Color(x / (float)w, y / (float)h, 0.5f));
        return t;
    }

    static Texture2D Solid(int w, int h, Color c)
    {
        var t = new Texture2D(w, h);
        // A fresh array of w * h entries is mapped to c so every pixel gets the colour.
        t.SetPixels(new Color[w * h].Select(_ => c).ToArray());
        return t;
    }

    static EditToolOld Open(Texture2D tex, bool share = true)
    {
        EditToolOld.IsShare = share;
        ImageLoader.editedTexture = tex;
        LoadScene("getimage");
        return EditToolOld.Instance;
    }

    /// <summary>
    /// Points are given in editor units and scaled by 12/1920 into world units before being turned
    /// into screen touches.
    /// </summary>
    static void Touch(params Vector2[] at) => Input.SetTouches(System.Array.ConvertAll(at, p =>
        new Touch { position = Camera.main.WorldToScreenPoint(p * (12 / 1920f)) }));

    static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 1e-3f, a + " != " + b);

    static void Same(Texture2D a, int ax, int ay, Texture2D b, int bx, int by) => Assert.Equal(a.GetPixel(ax, ay), b.GetPixel(bx, by));

    // The frame dragged to (200,-100) is cut out of the 400x300 photo and handed to ImageLoader.
    [Fact]
    public void EndEditHandsTheFramedPixelsToTheLoader()
    {
        var tex = Grad(400, 300);
        var e = Open(tex);
        // 400 by 300 is shown at 930 by 697.5, keeping 4:3.
        Assert.Equal(new Vector2(930, 697.5f), e.editImage.rectTransform.sizeDelta);
        Touch(new Vector2(200, -100));
        e.DragPoint(e.Points[3]);
        Assert.Equal(200, e.Points[1].localPosition.x, 3);
        Assert.Equal(-100, e.Points[2].localPosition.y, 3);
        // The opposite corner stays at (-465, 348.75), so the size is 200 + 465 by 348.75 + 100,
        // and the centre is at (-132.5, 124.375).
        Near(new Vector2(665, 448.75f), e.maskRect.sizeDelta);
        Near(new Vector3(-132.5f, 124.375f), e.maskRect.localPosition);
        Assert.Equal(e.editImage.transform.position, e.maskChildRect.position);
        e.EndEdit();
        var cut = ImageLoader.editedTexture;
        // 665 / 930 * 400 ≈ 286 columns. The cut must come from photo columns 0 to 285 and rows
        // 107 to 298.
        Assert.Equal((286, 192), (cut.width, cut.height));
        Same(cut, 0, 0, tex, 0, 107);
        Same(cut, 285, 191, tex, 285, 298);
        Assert.False(e.gameObject.activeSelf);
        Assert.True(e.MainScreen.activeSelf && e.PlanarImg.activeSelf);
        var l = ImageLoader.Instance;
        // The loader then processes the 286-wide texture.
        Assert.True(Host.RunUntil(() => l.width == 286 && !l.processing.activeSelf, 5));
    }

    // Corner handles clamp to the image; cut, rotate both ways and cancel.
    [Fact]
    public void HandlesClampCutRotatesAndCancelRestores()
    {
        var tex = Grad(400, 300);
        var e = Open(tex);
        Touch(new Vector2(-900, 900));
        e.DragPoint(e.Points[0]);
        // Dragging past the image clamps the handle to the corner at half the displayed size.
        Near(new Vector3(-465, 348.75f), e.Points[0].localPosition);
        Touch(new Vector2(-300, 200));
        e.DragPoint(e.Points[0]);
        Assert.Equal(-300, e.Points[2].localPosition.x, 3);
        Assert.Equal(200, e.Points[1].localPosition.y, 3);
        // The opposite corner sits at (465, -348.75): 465 + 300 = 765 and 200 + 348.75 = 548.75.
        Near(new Vector2(765, 548.75f), e.maskRect.sizeDelta);
        e.CutImage();
        var cut = e.editImage.sprite.texture;
        Assert.Equal((329, 235), (cut.width, cut.height));
        // 329 columns are kept, so the cut starts at photo column 400 - 329 = 71.
        Same(cut, 0, 0, tex, 71, 0);
        Assert.False(e.maskRect.gameObject.activeSelf);
        Assert.True(e.cancelB.activeSelf);
        Assert.False(e.editElementsRect.GetChild(3).gameObject.activeSelf);

        e.ChangeRotateDirection(1);
        e.RotateImage(e.editImage);
        var r1 = e.editImage.sprite.texture;
        Assert.Equal((235, 329), (r1.width, r1.height));
        // Direction 1 maps rotated pixel (x, y) to cut pixel (328 - y, x), so (5, 321) reads (7,
        // 5).
        Same(r1, 5, 328 - 7, cut, 7, 5);
        Assert.Same(r1, e.maskChildRect.GetComponent<UnityEngine.UI.Image>().sprite.texture);
        Assert.Equal(930, e.editImage.rectTransform.sizeDelta.x, 2);
        // The mask child's image uses the same rotated texture and size, and the width is refitted
        // to 930.
        Assert.Equal(e.editImage.rectTransform.sizeDelta, e.maskChildRect.sizeDelta);
        e.ChangeRotateDirection(0);
        e.RotateImage(e.editImage);
        var r0 = e.editImage.sprite.texture;
        // Turning back with direction 0 must give the cut pixels again.
        Same(r0, 0, 0, cut, 0, 0);
        Same(r0, 200, 100, cut, 200, 100);
        e.CancelAllChanges();
        Assert.Same(tex, e.editImage.sprite.texture);
        Assert.True(e.maskRect.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, e.maskRect.localPosition);
        Assert.True(e.editElementsRect.GetChild(3).gameObject.activeSelf);
        Assert.False(e.editElementsRect.GetChild(0).gameObject.activeSelf);
        // Cancel restores the original texture, re-centres and shows the mask, swaps the panel
        // buttons and brings back the half-transparent grey tint.
        Assert.Equal(new Color(0.23137255f, 0.23137255f, 0.23137255f, 0.5019608f), e.editImage.color);
    }

    // Outside share mode big photos shrink to 800 wide or 600 tall; the panel tweens closed and open.
    [Fact]
    public void NonShareScalesBigPhotosAndPanelTweens()
    {
        // IsShare is static, so the finally block resets it to true for the tests that follow.
        try
        {
            var e = Open(Grad(1000, 500), false);
            // A 1000 by 500 photo is capped at 800 wide, keeping 2:1. A 500 by 1000 photo is
            // capped at 600 tall, giving 300 by 600.
            Assert.Equal((800, 400), (ImageLoader.editedTexture.width, ImageLoader.editedTexture.height));
            Assert.Equal(0.5f, ImageLoader.editedTexture.GetPixel(400, 200).r, 1);
            Assert.Equal(1030, e.editImage.rectTransform.sizeDelta.x, 2);
            ImageLoader.editedTexture = Grad(500, 1000);
            e.UpdateEditTool();
            Assert.Equal((300, 600), (e.editImage.sprite.texture.width, e.editImage.sprite.texture.height));

            e.EditBSprites = new[] { Sprite.Create(Grad(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), Sprite.Create(Grad(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) };
            var panel = e.editElementsRect;
            // The first call tints the image white, hides the mask and shrinks the panel's y scale
            // to 0 before deactivating it. The second call reopens the panel to scale 1, shows the
            // mask and swaps the EditB sprite.
            e.ActivateEditElements();
            Assert.Equal(Color.white, e.editImage.color);
            Assert.False(e.maskRect.gameObject.activeSelf);
            Run(0.15f);
            Assert.InRange(panel.localScale.y, 0.01f, 0.99f);
            Assert.True(panel.gameObject.activeSelf);
            Run(0.3f);
            Assert.Equal(0, panel.localScale.y);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Same(e.EditBSprites[0], e.EditBImage.sprite);
            e.ActivateEditElements();
            Assert.True(panel.gameObject.activeSelf && e.maskRect.gameObject.activeSelf);
            Assert.Same(e.EditBSprites[1], e.EditBImage.sprite);
            Assert.Equal(0.5019608f, e.editImage.color.a, 4);
            Run(0.4f);
            Assert.Equal(1, panel.localScale.y);
        }
        finally { EditToolOld.IsShare = true; }
    }

    // One finger moves the frame (child counter-moves), two fingers scale it within 300..room.
    [Fact]
    public void MoveOrScaleMovesWithOneFingerAndScalesWithTwo()
    {
        var e = Open(Grad(400, 300));
        var m = e.maskRect;
        m.sizeDelta = new Vector2(400, 400);
        Touch(new Vector2(100, 50));
        // One finger moves the mask by 0.2 of the touch, (100, 50) giving (20, 10). Its child
        // moves the opposite way, so the photo under it stays put. A far touch to x 900 is
        // expected to give x 69.
        e.MoveOrScale(m);
        Near(new Vector3(20, 10), m.localPosition);
        Near(new Vector3(-20, -10), m.GetChild(0).localPosition);
        Touch(new Vector2(900, 0));
        e.MoveOrScale(m);
        Assert.Equal(16 + 0.2f * 265, m.localPosition.x, 3);
        m.localPosition = new Vector3(20, 10);
        Vector2 a = Camera.main.WorldToScreenPoint(Vector3.zero);
        // Two fingers moving 50 px apart each grow the 400 frame to 550. A huge spread is capped
        // at 677.5, and a huge pinch is held at 300.
        Input.SetTouches(new Touch { position = a, deltaPosition = new Vector2(-50, 0) }, new Touch { position = a + new Vector2(300, 0), deltaPosition = new Vector2(50, 0) });
        e.MoveOrScale(m);
        Near(new Vector2(550, 550), m.sizeDelta);
        Input.SetTouches(new Touch { position = a }, new Touch { position = a + new Vector2(1000, 0), deltaPosition = new Vector2(800, 0) });
        e.MoveOrScale(m);
        Near(new Vector2(677.5f, 677.5f), m.sizeDelta);
        Input.SetTouches(new Touch { position = a }, new Touch { position = a + new Vector2(10, 0), deltaPosition = new Vector2(-800, 0) });
        e.MoveOrScale(m);
        Assert.Equal(new Vector2(300, 300), m.sizeDelta);
    }

    // The narrower photo is resized to the other's height and they are laid side by side.
    [Fact]
    public void MergeTwoPhotoPutsThemSideBySide()
    {
        var e = Open(Grad(400, 300));
        // The narrower photo is resized to the other photo's height (red 100 by 50 becomes 200 by
        // 100), and the argument order is kept left to right, giving 500 by 100 either way.
        var m = e.MergeTwoPhoto(Solid(100, 50, Color.red), Solid(300, 100, Color.blue));
        Assert.Equal((500, 100), (m.width, m.height));
        Assert.Equal(Color.red, m.GetPixel(199, 99));
        Assert.Equal(Color.blue, m.GetPixel(200, 0));
        m = e.MergeTwoPhoto(Solid(300, 100, Color.red), Solid(100, 50, Color.blue));
        Assert.Equal((500, 100), (m.width, m.height));
        Assert.Equal(Color.red, m.GetPixel(299, 0));
        Assert.Equal(Color.blue, m.GetPixel(499, 99));
    }
}
