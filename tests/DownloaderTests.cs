using System.IO;
using UnityEngine;
using Xunit;

public class DownloaderTests : GameTest
{
    static Downloader.Pipe Wait(Downloader.Pipe p)
    {
        // Fails the test unless the pipe is ready within 3 s.
        Assert.True(Host.RunUntil(() => p.ready, 3));
        return p;
    }

    static StandIns.GameServer Serve()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllBytes(dir + "/a.png", new Texture2D(70, 60).EncodeToPNG());
        File.WriteAllBytes(dir + "/b.jpg", new Texture2D(8, 8).EncodeToJPG());
        var s = StandIns.GameServer.Start(dir);
        Device.WebHost = s.Url;
        return s;
    }

    const string Img = "http://images.example/images/a.png", Json = "http://images.example/getStarDayImage.php";

    [Fact]
    public void DownloadCachesAndReadsBack()
    {
        LoadScene("Final");
        var d = Downloader.instance;
        using (Serve())
        {
            var p = Wait(d.Download(Img, "a.png"));
            Assert.Same(p.outputTexture, p.outputSprite.texture);
            Assert.Equal(70, p.outputTexture.width);
            // A PNG stored under a .jpg name still decodes, 60 px high.
            Assert.Equal(60, Wait(d.Download(Img, "a.jpg")).outputTexture.height);
            Assert.StartsWith("{\"status\":\"OK\"", Wait(d.Download(Json, "s.txt")).outputText);
        }
        // With no server, all three results come from the cache; a true third argument skips the
        // cache, so that request fails with an error and no texture.
        Device.WebHost = null;
        Assert.Equal(70, Wait(d.Download(Img, "a.png")).outputTexture.width);
        Assert.Equal(60, Wait(d.Download(Img, "a.jpg")).outputSprite.texture.height);
        Assert.StartsWith("{\"status\":\"OK\"", Wait(d.Download(Json, "s.txt")).outputText);
        var failed = Wait(d.Download(Img, "a.png", true));
        Assert.NotNull(failed.error);
        Assert.Null(failed.outputTexture);
    }

    [Fact]
    public void DownloadReportsErrorsAndTakesEightPixelsAsText()
    {
        LoadScene("Final");
        var d = Downloader.instance;
        // A cached file with an unknown extension yields no text, no texture and no error.
        File.WriteAllText(Downloader.Cache_path + "/x.bin", "data");
        var p = Wait(d.Download(Img, "x.bin"));
        Assert.True(p.outputText == null && p.outputTexture == null && p.error == null);
        using var s = Serve();
        p = Wait(d.Download("http://images.example/images/none.png", "n.png"));
        // A 404 is reported by its status line, and nothing is left in the cache.
        Assert.Equal("404 Not Found", p.error);
        Assert.False(File.Exists(Downloader.Cache_path + "/n.png"));
        // The 8x8 JPG gives no sprite and comes back as text instead.
        p = Wait(d.Download("http://images.example/images/b.jpg", "b.jpg"));
        Assert.Null(p.outputSprite);
        Assert.NotEmpty(p.outputText);
    }

    [Fact]
    public void DownloadAdvertSkipsTheCache()
    {
        LoadScene("Final");
        var d = Downloader.instance;
        using var s = Serve();
        // DownloadAdvert gives the same texture and sprite pair and the JSON text, but writes no
        // PNG into the cache; errors come back as with Download.
        var p = Wait(d.DownloadAdvert(Img));
        Assert.Same(p.outputTexture, p.outputSprite.texture);
        Assert.Equal(70, p.outputTexture.width);
        Assert.Contains("image_url", Wait(d.DownloadAdvert("http://ads.example/getAdvert.php")).outputText);
        Assert.Empty(Directory.GetFiles(Downloader.Cache_path, "*.png"));
        Assert.Equal("404 Not Found", Wait(d.DownloadAdvert("http://ads.example/x.png")).error);
    }
}
