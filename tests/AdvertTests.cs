using System.IO;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class AdvertTests : GameTest
{
    static bool Net(System.Func<bool> c) => System.Threading.SpinWait.SpinUntil(() => WWW.Pending == 0, 5000) && c();
    /// <summary>
    /// Throws a NullReferenceException when no private instance field has the given name, so a
    /// renamed field fails the test at once.
    /// </summary>
    static T Field<T>(object o, string n) => (T)o.GetType().GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    [Fact]
    public void WatchAdsCreditsRewardOrFallsBack()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        f.WatchAds();
        // The reward is credited during this short run: the Final scene's starting 3 lols become
        // 6.
        Run(0.2f);
        Assert.Equal("rewardedVideo", Advertisement.ShownPlacements[^1]);
        Assert.Equal(6, ShopManager.Instance.lols);
        f.WatchAdsAdmob();
        Assert.Equal(1, AndroidAdMobController.Instance.InterstitialsShown);
        // The internet popup is opened by hand here to show that starting an interstitial closes
        // it again and uses up the loaded ad.
        f.popup_internet.SetActive(true);
        ShowAdmob.instance.StartInterstitialAd();
        Run(0.1f);
        Assert.False(f.popup_internet.activeSelf || ShowAdmob.instance.IsInterstitialAdReady);
        // Offline, WatchAds opens the internet popup instead of a video, and the closed-video
        // callback hides that popup without crediting any lols.
        Device.InternetReachable = false;
        f.WatchAds();
        Assert.True(f.popup_internet.activeSelf);
        f.VideoAdClosed();
        Assert.False(f.popup_internet.activeSelf);
        Assert.Equal(6, ShopManager.Instance.lols);
        // With a custom advert ready, the AdMob request opens the custom ad popup rather than the
        // internet popup.
        CustomAdvert.instance.ad_ready = true;
        f.WatchAdsAdmob();
        Assert.True(f.popup_customad.activeSelf);
        Assert.False(f.popup_internet.activeSelf);
    }

    [Fact]
    public void AdmobBannerFollowsHideAndInterstitialReloads()
    {
        // The component is created offline, so the interstitial reload timing checked later is the
        // offline one.
        Device.InternetReachable = false;
        var ad = new GameObject("ads").AddComponent<ShowAdmob>();
        PlayerLoop.Tick(0.1f);
        var first = Field<BannerView>(ad, "banner1");
        var inter = Field<InterstitialAd>(ad, "interstitial");
        // One 0.1 s tick after creation is enough for the first banner to be shown.
        Assert.True(first.IsShown && ad.isAdOnScreen());
        // HideASAP replaces the banner: the next tick destroys the shown one and leaves a new
        // hidden one, and the tick after that destroys that one too, so banner1 has to be read
        // again afterwards.
        ad.HideASAP();
        PlayerLoop.Tick(0.1f);
        var banner = Field<BannerView>(ad, "banner1");
        Assert.True(first.IsDestroyed && !banner.IsDestroyed && !banner.IsShown && !ad.isAdOnScreen());
        PlayerLoop.Tick(0.1f);
        Assert.True(banner.IsDestroyed);
        banner = Field<BannerView>(ad, "banner1");
        // A brief spell online while hidden must not show the banner; only clearing the static
        // ShowAdmob.hide does.
        Device.InternetReachable = true;
        Run(0.1f);
        Device.InternetReachable = false;
        Assert.False(banner.IsShown);
        ShowAdmob.hide = false;
        Run(0.1f);
        Assert.True(banner.IsShown && ad.isAdOnScreen());
        ShowAdmob.hide = true;
        Run(0.1f);
        Assert.False(banner.IsShown || ad.isAdOnScreen());
        // Play time since creation is 4.9 s here and 5.3 s after the next run, so the offline
        // interstitial must be swapped for a new object between those two points.
        Run(4.3f);
        Assert.Same(inter, Field<InterstitialAd>(ad, "interstitial"));
        Run(0.4f);
        var second = Field<InterstitialAd>(ad, "interstitial");
        Assert.True(inter.IsDestroyed && !second.IsDestroyed);
        // Back online, the same interstitial object is kept, and it only reports ready between
        // 14.5 and 15.1 s later.
        Device.InternetReachable = true;
        Run(14.5f);
        Assert.Same(second, Field<InterstitialAd>(ad, "interstitial"));
        Assert.False(ad.IsInterstitialAdReady);
        Run(0.6f);
        Assert.True(ad.IsInterstitialAdReady);
        // A second ShowAdmob must be removed within 0.1 s, leaving a single instance.
        new GameObject("dup").AddComponent<ShowAdmob>();
        Run(0.1f);
        Assert.Single(Object.FindObjectsOfType<ShowAdmob>());
    }

    [Fact]
    public void CustomAdvertTakesAnErrorPageAsAFailureAndRetries()
    {
        // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
        // HttpListener can take that port as Device.WebHost.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        Device.WebHost = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var page = new System.Net.HttpListener();
        page.Prefixes.Add(Device.WebHost + "/");
        page.Start();
        int requests = 0;
        // Every request, whatever its path, gets an HTML error page with the default 200 status;
        // only getAdvert.php requests are counted.
        System.Threading.Tasks.Task.Run(async () =>
        {
            while (true)
            {
                var c = await page.GetContextAsync();
                if (c.Request.RawUrl.EndsWith("/getAdvert.php")) System.Threading.Interlocked.Increment(ref requests);
                c.Response.OutputStream.Write("<html><body>Internal Server Error</body></html>"u8);
                c.Response.Close();
            }
        });
        LoadScene("Final");
        // CustomAdvert must treat the HTML body as a failed load within 2 s, after exactly one
        // request, and then retry by itself within another 3.5 s.
        Assert.True(Host.RunUntil(() => Net(() => CustomAdvert.instance.connection_failed), 2));
        Assert.Equal(1, requests);
        Assert.True(Host.RunUntil(() => Net(() => requests == 2), 3.5f));
    }

    [Fact]
    public void CustomAdvertRetriesThenPopupCountsDown()
    {
        // The server starts with an empty folder, so the first advert load fails; ad.png is only
        // written after connection_failed is seen.
        var dir = Directory.CreateTempSubdirectory("ads").FullName;
        using var s = StandIns.GameServer.Start(dir);
        Device.WebHost = s.Url;
        Device.SystemMemoryMB = 512;
        LoadScene("Final");
        var ca = CustomAdvert.instance;
        Assert.True(Host.RunUntil(() => Net(() => ca.connection_failed), 2));
        // The 6 px width is what the popup's sprite is matched against later.
        var tex = new Texture2D(6, 4);
        File.WriteAllBytes(Path.Combine(dir, "ad.png"), tex.EncodeToPNG());
        var f = Fight.Instance;
        f.popup_customad.SetActive(true);
        var pop = f.popup_customad.GetComponent<PopupCustomAd>();
        // The condition is always false, so this runs the full 2.5 s while still letting pending
        // requests finish; by then the retry has not yet produced a ready ad.
        Host.RunUntil(() => Net(() => false), 2.5f);
        Assert.False(ca.ad_ready);
        Assert.True(pop.spinner.gameObject.activeSelf && !pop.img.gameObject.activeSelf);
        // While the ad is loading, the close button counts down and Close is ignored.
        Assert.Equal("Close(3)", pop.btn.text);
        pop.Close();
        Assert.True(pop.gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => Net(() => ca.ad_ready), 2));
        Run(0.1f);
        Assert.Equal(6, pop.img.sprite.texture.width);
        Assert.True(pop.img.gameObject.activeSelf && !pop.spinner.gameObject.activeSelf);
        // The cache file name is "f", then the string hash of the thumbnail URL, then .jpg. String
        // hashes differ between .NET processes, so this matches only because the test and the game
        // run in one process.
        var url = s.Url + "/thumb.php?img=" + s.Url + "/images/ad.png";
        Assert.True(File.Exists(Path.Combine(Downloader.Cache_path, "f" + url.GetHashCode() + ".jpg")));
        // OpenLink opens the full image URL, not the thumbnail one.
        pop.OpenLink();
        Assert.Equal(s.Url + "/images/ad.png", Application.LastOpenedURL);
        // After another 2.5 s the countdown is over, the label reads Close Ad and Close hides the
        // popup.
        Run(2.5f);
        Assert.Equal("Close Ad", pop.btn.text);
        pop.Close();
        Assert.False(pop.gameObject.activeSelf);
    }
}
