/*
 * Exercises the photo sources that lead to the edit scene: saved pictures in the app cache,
 * gallery files, camera shots, the web-cam shooter, the star-of-the-day strip and the web image
 * search. Helpers write blank PNGs of chosen sizes to disk, and can serve a folder of them through
 * a local game server whose URL becomes Device.WebHost, so each expected width traces back to one
 * file. Most tests end by waiting for the "getimage" scene and reading the static
 * ImageLoader.editedTexture, which some tests also set before loading that scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PhotoSourceTests : GameTest, System.IDisposable
{
    /// <summary>
    /// Explicit implementation so teardown first puts the static PhotoLoader.isNeedPhotoLoader back
    /// to true, then runs the inherited Dispose, keeping a value changed by one test out of the
    /// next.
    /// </summary>
    void System.IDisposable.Dispose()
    {
        PhotoLoader.isNeedPhotoLoader = true;
        Dispose();
    }

    /// <summary>
    /// Writes a blank w by h texture as a PNG into dir, creating dir if needed, and returns the
    /// full path; tests tell files apart only by these sizes.
    /// </summary>
    static string Png(string dir, string name, int w, int h)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, name), new Texture2D(w, h).EncodeToPNG());
        return Path.Combine(dir, name);
    }

    /// <summary>
    /// Each call uses a fresh temp folder in which the i-th name gets width 70 + i and height 80,
    /// so Found[6] (dog0.png) is 76 wide; callers dispose the returned server with using.
    /// </summary>
    static StandIns.GameServer Serve(params string[] names)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        for (int i = 0; i < names.Length; i++) Png(dir, names[i], 70 + i, 80);
        var s = StandIns.GameServer.Start(dir);
        Device.WebHost = s.Url;
        return s;
    }

    /// <summary>
    /// Eleven files: a "cat dog" search matches the first ten, and "emu" matches only the last.
    /// </summary>
    static readonly string[] Found = { "cat0.png", "cat1.png", "cat2.png", "cat3.png", "cat4.png", "cat5.png", "dog0.png", "dog1.png", "dog2.png", "dog3.png", "emu.png" };

    /// <summary>
    /// Saved photos are read from the platform's temporary cache path, so files written here appear
    /// as recent photos.
    /// </summary>
    static string Cache => Application.temporaryCachePath;

    [Fact]
    public void RecentPhotoOpensInGetImage()
    {
        Png(Cache, "oldimg0.png", 120, 120);
        Png(Cache, "oldimg1.png", 90, 180);
        Png(Cache, "oldimg2.png", 63, 100);
        LoadScene("Final");
        var pl = PhotoLoader.Instance;
        // Saved photos are shown as centred 3:4 crops: 120x120 gives a 90x120 rect at x offset 15
        // = (120 - 90) / 2, and 90x180 gives 90x120 at y offset 30 = (180 - 120) / 2.
        Assert.Equal(new Rect(15, 0, 90, 120), pl.images[0].sprite.rect);
        Assert.Equal(new Rect(0, 30, 90, 120), pl.images[1].sprite.rect);
        // The 63x100 file leaves slot 2 hidden, and slot 3 has no file at all.
        Assert.False(pl.images[2].gameObject.activeSelf);
        Assert.False(pl.images[3].gameObject.activeSelf);
        // An empty slot starts no load, so Processing stays off; slot 1 hands over the uncropped
        // 90x180 texture, as the height of 180 shows.
        pl.LoadImageFromSave(3);
        Assert.False(pl.Processing.activeSelf);
        pl.LoadImageFromSave(1);
        Assert.True(pl.Processing.activeSelf);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "getimage", 2));
        Assert.Equal(180, ImageLoader.editedTexture.height);
    }

    [Fact]
    public void ImageLoaderShowsAndReloadsSavedPhotos()
    {
        Png(Cache, "oldimg0.png", 120, 120);
        // editedTexture is set before the scene loads so updateTexture has a texture to show.
        ImageLoader.editedTexture = new Texture2D(64, 64);
        LoadScene("getimage");
        var l = ImageLoader.Instance;
        l.updateTexture();
        Run(0.1f);
        Assert.Equal(new Rect(15, 0, 90, 120), l.image1.sprite.rect);
        Assert.False(l.image2.gameObject.activeSelf);
        // Slot 1 has no file, so nothing starts; slot 0 loads the full 120-wide image.
        l.LoadImageFromSave(1);
        Assert.False(l.processing.activeSelf);
        l.LoadImageFromSave(0);
        Assert.True(Host.RunUntil(() => l.texture != null && l.texture.width == 120, 2));
        var saved = l.texture;
        // Slot 3 takes the star-of-the-day sprite rather than a cached file.
        StarDay.img = Sprite.Create(new Texture2D(70, 80), new Rect(0, 0, 70, 80), Vector2.zero);
        l.LoadImageFromSave(3);
        Assert.True(Host.RunUntil(() => l.texture == StarDay.img.texture, 2));
        // Compared with == rather than Assert.Null because Unity's overloaded equality reports a
        // destroyed object as null, so the replaced texture is expected to be destroyed.
        Assert.True(saved == null);
    }

    [Fact]
    public void PhotoLoaderPicksFromCameraAndGallery()
    {
        LoadScene("Final");
        var pl = PhotoLoader.Instance;
        pl.Processing.SetActive(true);
        // With no camera image set, the camera request ends within 0.1 s and hides Processing.
        pl.GetImageFromCamera();
        Run(0.1f);
        Assert.False(pl.Processing.activeSelf);
        Png(Device.GalleryFolder, "a.png", 66, 77);
        pl.GetImageFromGallery();
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "getimage", 2));
        Assert.Equal(77, ImageLoader.editedTexture.height);
        Device.CameraImage = Png(Cache, "shot.png", 50, 60);
        // Once the scene is getimage, this camera result is expected to leave editedTexture at the
        // gallery image's height of 77.
        AndroidCamera.Instance.GetImageFromCamera();
        Run(0.1f);
        Assert.Equal(77, ImageLoader.editedTexture.height);
    }

    [Fact]
    public void ImageLoaderPicksFromGalleryAndWebCam()
    {
        ImageLoader.editedTexture = new Texture2D(64, 64);
        LoadScene("getimage");
        var l = ImageLoader.Instance;
        l.updateTexture();
        Run(0.2f);
        // With the gallery folder still empty, the request shows processing and hides it again
        // within 0.1 s.
        l.GetImageFromGallery();
        Assert.True(l.processing.activeSelf);
        Run(0.1f);
        Assert.False(l.processing.activeSelf);
        Png(Device.GalleryFolder, "a.png", 90, 70);
        l.GetImageFromGallery();
        Assert.True(Host.RunUntil(() => l.width == 90, 2));

        Device.CameraImage = Png(Cache, "shot.png", 40, 30);
        // A 90-degree rotation swaps the shot's sides: the 40x30 preview plane is scaled 40/30
        // across, and Accept yields an image 30 wide and 40 high, while 180 degrees keeps 40x30.
        WebCamTexture.RotationAngle = 90;
        l.GetImageFromCamera();
        var cam = Object.FindObjectOfType<WebCamShooter>();
        // The previous-camera object is hidden while the shooter is open and shown again after
        // Accept or Exit.
        Assert.False(cam.prevcam.activeSelf);
        Run(0.1f);
        Assert.Equal(new Vector3(40 / 30f, 1, 1), cam.plane.transform.localScale);
        // Switching moves to the next device, "Camera 1"; the second call switches back before
        // accepting.
        cam.ChangeCam();
        var tex = (WebCamTexture)cam.plane.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal("Camera 1", tex.deviceName);
        cam.ChangeCam();
        cam.Accept();
        Assert.True(Host.RunUntil(() => l.width == 30 && l.height == 40, 2));
        Assert.True(cam.prevcam.activeSelf);
        WebCamTexture.RotationAngle = 180;
        l.GetImageFromCamera();
        Object.FindObjectOfType<WebCamShooter>().Accept();
        Assert.True(Host.RunUntil(() => l.width == 40 && l.height == 30 && l.texture.width == 40, 2));
        WebCamTexture.RotationAngle = 0;

        l.GetImageFromCamera();
        cam = Object.FindObjectOfType<WebCamShooter>();
        // Exit cancels without an image; the shooter object is gone by the next frame, which the
        // Unity null comparison detects.
        cam.Exit();
        Assert.True(cam.prevcam.activeSelf);
        Assert.False(l.processing.activeSelf);
        Run(0.1f);
        Assert.True(cam == null);
    }

    [Fact]
    public void StarOfTheDayHandsChosenPicture()
    {
        // The three served pictures are 70, 71 and 72 wide, so the strip is filled once its third
        // slot shows a 72-wide sprite.
        using var s = Serve("s0.png", "s1.png", "s2.png");
        LoadScene("Final");
        var star = Object.FindObjectOfType<StarDay>();
        var slots = star.ImagesContent;
        Assert.True(Host.RunUntil(() => slots.GetChild(2).GetComponent<Image>().sprite?.texture.width == 72, 3));
        // With s0.png gone the chosen picture fails to load and Processing turns off again; the
        // file is then written back.
        File.Delete(Path.Combine(s.ImagesFolder, "s0.png"));
        star.SetImage();
        Assert.True(Host.RunUntil(() => !PhotoLoader.Instance.Processing.activeSelf, 3));
        Png(s.ImagesFolder, "s0.png", 70, 80);
        Assert.True(slots.GetChild(0).gameObject.activeSelf);
        Assert.False(slots.GetChild(3).gameObject.activeSelf);
        // From index 0 the steps are expected to wrap around the three pictures: four forward
        // reach 1, two back reach 2, the 72-wide s2.png.
        for (int i = 0; i < 4; i++) star.NextImage();
        star.PrevImage();
        star.PrevImage();
        star.SetImage();
        Assert.True(PhotoLoader.Instance.Processing.activeSelf);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "getimage", 3));
        Assert.Equal(72, ImageLoader.editedTexture.width);
        Assert.Equal(72, StarDay.img.texture.width);
        // Set back before reloading Final, as the Dispose method also does.
        PhotoLoader.isNeedPhotoLoader = true;
        LoadScene("Final");
        star = Object.FindObjectOfType<StarDay>();
        Run(0.3f);
        // Direct selection of slot 1 hands over the 71-wide s1.png.
        star.SelectImage(1);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "getimage", 3));
        Assert.Equal(71, ImageLoader.editedTexture.width);
    }

    [Fact]
    public void StarOfTheDayBuildsNothingFromFailedOrEmptyReply()
    {
        // Without a server the strip stays empty, so selecting or stepping does nothing and the
        // first slot stays hidden; a server with no files gives the same result.
        LoadScene("Final");
        Run(0.5f);
        var star = Object.FindObjectOfType<StarDay>();
        star.SelectImage(0);
        star.NextImage();
        Assert.False(PhotoLoader.Instance.Processing.activeSelf);
        Assert.False(star.ImagesContent.GetChild(0).gameObject.activeSelf);
        using var s = Serve();
        LoadScene("Final");
        Run(0.5f);
        Assert.False(Object.FindObjectOfType<StarDay>().ImagesContent.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void WebSearchPagesSelectsAndAccepts()
    {
        using var s = Serve(Found);
        LoadScene("Final");
        var ws = Object.FindObjectOfType<WebSearch>();
        ws.inputText.text = "cat dog";
        ws.SaveWordSearch();
        // Slot 6 is 76 wide, so it holds dog0.png, the seventh match.
        Assert.True(Host.RunUntil(() => ws.WebImages[6].enabled, 3));
        Assert.Equal(76, ws.WebImages[6].sprite.texture.width);
        Assert.True(ws.nextB.activeSelf);
        // The next page has img10 in slot 2 and leaves slot 3 empty, so it holds the last three of
        // the ten matches and hides the next button.
        ws.LoadImagesB(true);
        Assert.True(Host.RunUntil(() => ws.previousB.activeSelf, 3));
        Assert.Equal("img10", ws.WebImages[2].name);
        Assert.False(ws.WebImages[3].enabled);
        Assert.False(ws.nextB.activeSelf);
        ws.LoadImagesB(false);
        Assert.True(Host.RunUntil(() => ws.WebImages[6].enabled, 3));
        Assert.Equal("img1", ws.WebImages[0].name);
        // Cancelling while the preview loads turns Processing off; the second selection waits for
        // the 72-wide cat2.png preview, and cancelling then clears the sprite.
        ws.SelectImage(2);
        Assert.True(ws.selectedImage.activeSelf);
        ws.CancelImage();
        Assert.False(PhotoLoader.Instance.Processing.activeSelf);
        ws.SelectImage(2);
        Assert.True(Host.RunUntil(() => ws.ImagePreview.sprite != null, 3));
        Assert.Equal(72, ws.ImagePreview.sprite.texture.width);
        ws.CancelImage();
        Assert.False(ws.selectedImage.activeSelf);
        Assert.Null(ws.ImagePreview.sprite);
        ws.SelectImage(3);
        Assert.True(Host.RunUntil(() => ws.ImagePreview.sprite != null, 3));
        // Accepting slot 3 hands the 73-wide cat3.png to the edit scene.
        ws.AcceptImage(ws.ImagePreview);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == "getimage", 3));
        Assert.Equal(73, ImageLoader.editedTexture.width);
    }

    [Fact]
    public void WebSearchShowsFewResultsEndsFailedSearchesAndReusesCachedThumbs()
    {
        using var s = Serve(Found);
        LoadScene("Final");
        var ws = Object.FindObjectOfType<WebSearch>();
        ws.inputText.text = "emu";
        ws.SaveWordSearch();
        // A single match fills slot 0 only and shows neither the wait text nor any paging button.
        Assert.True(Host.RunUntil(() => ws.WebImages[0].enabled, 3));
        Assert.False(ws.WaitTextGameObject.activeSelf || ws.WebImages[1].enabled || ws.nextB.activeSelf || ws.previousB.activeSelf);
        // With the internet unreachable the search ends by hiding the wait text.
        Device.InternetReachable = false;
        ws.SaveWordSearch();
        Assert.True(Host.RunUntil(() => !ws.WaitTextGameObject.activeSelf, 2));
        Device.InternetReachable = true;
        // With cacheImages on, returning to the first page reuses the same thumbnail sprite
        // object; the static flag is cleared again before the checks.
        WebSearch.cacheImages = true;
        ws.inputText.text = "cat dog";
        ws.SaveWordSearch();
        Assert.True(Host.RunUntil(() => ws.WebImages[6].enabled, 3));
        var first = ws.WebImages[0].sprite;
        ws.LoadImagesB(true);
        Assert.True(Host.RunUntil(() => ws.previousB.activeSelf, 3));
        ws.LoadImagesB(false);
        Assert.True(Host.RunUntil(() => ws.WebImages[6].enabled, 3));
        WebSearch.cacheImages = false;
        Assert.Same(first, ws.WebImages[0].sprite);
        Assert.True(ws.nextB.activeSelf);
    }
}
