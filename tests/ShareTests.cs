/*
 * Covers video recording through Everyplay, saving recordings into the gallery, the animated share
 * menu, the device checks before video sharing and the share bonus. Ready loads Final, runs
 * ProcessAfterEarsFixing and lets 0.1 s pass, giving each test the same starting point.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShareTests : GameTest
{
    static Fight Ready()
    {
        LoadScene("Final");
        Fight.Instance.ProcessAfterEarsFixing();
        Run(0.1f);
        return Fight.Instance;
    }

    [Fact]
    public void RecordButtonRecordsAndStopOffersVideoShare()
    {
        var f = Ready();
        var btn = f.everyplayRecordButton.GetComponent<Image>();
        Assert.True(btn.gameObject.activeSelf);
        // Recording targets 25 fps, or 20 on a 512 MB device flagged as low memory, and tags the
        // clip with a score of 3.
        Assert.Equal(25, Everyplay.TargetFPS);
        f.OnRecordButtonPress();
        Assert.True(Everyplay.IsRecording());
        Assert.Equal(3, Everyplay.Metadata["score"]);
        Run(0.5f);
        // While recording, the button alpha follows PingPong(time, 1); stopping restores alpha 1
        // and shows the video share popup.
        Assert.Equal(Mathf.PingPong(Time.time, 1f), btn.color.a, 2);
        f.OnRecordButtonPress();
        Assert.False(Everyplay.IsRecording());
        Assert.True(f.popup_video_share.activeSelf);
        Assert.Equal(1f, btn.color.a);
        f.ReplayRecordedVideo();
        // Replay hands the recording path to Handheld, and sharing opens the Everyplay sharing
        // modal once more.
        Assert.Equal(Everyplay.LastRecordingPath, Handheld.LastMoviePath);
        int shown = Everyplay.SharingModalShown;
        f.ShareWithEveryplay();
        Assert.Equal(shown + 1, Everyplay.SharingModalShown);
    }

    [Fact]
    public void RecordingStopsAfter40sAndGallerySaveNeedsVip()
    {
        Device.SystemMemoryMB = 512;
        var f = Ready();
        Assert.True(Everyplay.LowMemoryDevice);
        Assert.Equal(20, Everyplay.TargetFPS);
        f.OnRecordButtonPress();
        // The private timer is set by reflection to 39.7 s: after 0.2 s (39.9) recording goes on,
        // after another 0.2 s (40.1) it stops.
        typeof(Fight).GetField("recTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, 39.7f);
        Run(0.2f);
        Assert.True(Everyplay.IsRecording());
        Run(0.2f);
        Assert.False(Everyplay.IsRecording());
        Assert.True(f.popup_video_share.activeSelf);
        // Without the VIP pref saving opens the shop and creates no folder; with it one
        // liveMusicFace_*.mp4 is written under LiveMusicFace, passed to the gallery update and
        // reported as a success.
        f.SaveIntoMobileGallery();
        Assert.True(f.popup_shop.activeSelf);
        var dir = Path.Combine(Device.StorageRoot, "LiveMusicFace");
        Assert.False(Directory.Exists(dir));
        PlayerPrefs.SetInt(GooglePaymentManager.ANDROID_VIP_VERSION, 1);
        f.SaveIntoMobileGallery();
        Assert.True(VideoEncoder.IsInited());
        var saved = Assert.Single(Directory.GetFiles(dir, "liveMusicFace_*.mp4"));
        Assert.Equal(saved, AndroidJavaObject.GalleryUpdates[^1]);
        Assert.Equal("Save to gallery : SUCCESSFULL !", f.btn_share.popup_error.tx.text);
    }

    [Fact]
    public void ShareMenuEasesOpenAndOpensEachPopup()
    {
        var f = Ready();
        var m = f.btn_share;
        m.Toggle();
        // Opening eases the panel to 790 to 800 high within 2 s; closing keeps it shown at 1.4 s
        // and hides it by 1.8 s at 100 to 115.
        Run(2f);
        Assert.InRange(m.back.sizeDelta.y, 790f, 800f);
        m.Toggle();
        Run(1.4f);
        Assert.True(m.back.gameObject.activeSelf);
        Run(0.4f);
        Assert.False(m.back.gameObject.activeSelf);
        Assert.InRange(m.back.sizeDelta.y, 100f, 115f);
        GameObject B(string n) => m.back.Find(n).gameObject;
        CustomAdvert.instance.connection_failed = false;
        // Each icon shows its share picture and moves the bubble's ModelLock target to it;
        // btn_more shows the save picture set to share ALL.
        m.ClickIcon(B("btn_facebook"));
        Assert.True(m.fb_sharepic.activeSelf);
        Assert.Same(B("btn_facebook"), m.bubble.GetComponent<ModelLock>().target);
        m.ClickIcon(B("btn_twitter"));
        m.ClickIcon(B("btn_instagram"));
        Assert.True(m.tw_sharepic.activeSelf && m.instagram_sharepic.activeSelf && !m.save_sharepic.activeSelf);
        m.ClickIcon(B("btn_more"));
        Assert.True(m.save_sharepic.activeSelf);
        Assert.Equal(ScreenshotCam.SHARE.ALL, m.save_sharepic.GetComponent<ScreenshotCam>().type);
        // With the connection marked failed, ClickSave shows the internet popup and the bubble
        // stays on btn_more.
        CustomAdvert.instance.connection_failed = true;
        f.ClickSave();
        Assert.True(m.popup_internet.activeSelf);
        Assert.Same(B("btn_more"), m.bubble.GetComponent<ModelLock>().target);
    }

    [Fact]
    public void ShareVideoRefusesWeakPhones()
    {
        var f = Ready();
        var m = f.btn_share;
        CustomAdvert.instance.connection_failed = false;
        // Hides the error and video popups first so each attempt is judged alone: an error text is
        // expected exactly when error is given, otherwise the video popup.
        void Try(string btn, string error)
        {
            m.popup_error.gameObject.SetActive(false);
            m.all_sharevideo.SetActive(false);
            m.ClickIcon(m.back.Find(btn).gameObject);
            m.ShareVideo();
            Assert.Equal(error != null, m.popup_error.gameObject.activeSelf);
            if (error != null) Assert.Equal(error, m.popup_error.tx.text);
            Assert.Equal(error == null, m.all_sharevideo.activeSelf);
        }
        // SDK level 17 is below Android 4.3 (API 18); the two named chipsets and 512 MB are
        // refused, and Twitter is sent to manual saving.
        Device.SdkLevel = 17;
        Try("btn_facebook", "Sorry your mobile needs at least android 4.3 to use it");
        Device.SdkLevel = 21;
        foreach (var chip in new[] { "qcom", "hi6210sft" })
        {
            Device.Chipset = chip;
            Try("btn_facebook", "video not available for this version...");
        }
        Device.Chipset = "exynos";
        Device.SystemMemoryMB = 512;
        Try("btn_facebook", "We don't support the video sharing on your phone, we are very sorry!");
        Device.SystemMemoryMB = 2048;
        Try("btn_twitter", "SAVE and share manually");
        Try("btn_facebook", null);
        // Facebook sets its static flag; the save icon sets share_savevideo and clears the
        // Facebook one.
        Assert.True(ShareMenu.share_facebookvideo);
        Try("btn_save", null);
        Assert.True(ShareMenu.share_savevideo && !ShareMenu.share_facebookvideo);
    }

    [Fact]
    public void ShareBonusAddsLolAndAsksRatingEveryThirdShare()
    {
        var f = Ready();
        var bonus = f.btn_share.popup_sharebonus;
        // Each collect closes the bonus and adds one lol to the starting 3; the third opens the
        // rate popup and resets sharecnt.
        for (int i = 1; i <= 3; i++)
        {
            Assert.False(f.popup_rate.activeSelf);
            bonus.SetActive(true);
            bonus.GetComponent<PopupSharebonus>().Collect();
            Assert.False(bonus.activeSelf);
            Assert.Equal(3 + i, ShopManager.Instance.lols);
        }
        Assert.True(f.popup_rate.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("sharecnt"));
    }
}
