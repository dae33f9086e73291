// Stand-in for the game's web server (the ads.example / images.example hosts): a small HTTP server on
// 127.0.0.1 with a free port, serving a folder of images. It answers getAdvert.php,
// getStarDayImage.php, searchImages2.php?key=, thumb.php?img= and the image files, all computed from
// the folder. Requests are routed by the file name at the end of the path. The host points
// Device.WebHost at Url so that WWW sends the game's ".example" URLs here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIns
{
    public sealed class GameServer : IDisposable
    {
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly HttpListener listener = new HttpListener();

        public string Url { get; }
        public string ImagesFolder { get; }

        GameServer(string imagesFolder, int port)
        {
            ImagesFolder = Path.GetFullPath(imagesFolder);
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
        }

        public static GameServer Start(string imagesFolder)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new GameServer(imagesFolder, port);
            server.listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string raw = ctx.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            Dictionary<string, string> query = ParseQuery(q < 0 ? string.Empty : raw.Substring(q + 1));
            string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));

            try
            {
                switch (name)
                {
                    case "getAdvert.php":
                        SendJson(ctx, Advert());
                        break;
                    case "getStarDayImage.php":
                        SendJson(ctx, StarDay());
                        break;
                    case "searchImages2.php":
                        SendJson(ctx, Search(query.TryGetValue("key", out string key) ? key : string.Empty));
                        break;
                    case "thumb.php":
                        // img is a full image URL; the thumbnail is the image file it names.
                        string img = query.TryGetValue("img", out string u) ? u : string.Empty;
                        int qi = img.IndexOf('?');
                        if (qi >= 0)
                            img = img.Substring(0, qi);
                        SendImage(ctx, img.Substring(img.LastIndexOf('/') + 1));
                        break;
                    default:
                        SendImage(ctx, name);
                        break;
                }
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        List<string> Images()
        {
            if (!Directory.Exists(ImagesFolder))
                return new List<string>();
            return Directory.GetFiles(ImagesFolder)
                .Select(Path.GetFileName)
                .Where(f => Path.GetExtension(f).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg")
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
        }

        string ImageUrl(string file)
        {
            return Url + "/images/" + Uri.EscapeDataString(file);
        }

        string ThumbUrl(string file)
        {
            return Url + "/thumb.php?img=" + ImageUrl(file);
        }

        object Advert()
        {
            List<string> images = Images();
            return new Dictionary<string, object>
            {
                ["status"] = images.Count > 0 ? "OK" : "ERROR",
                ["data"] = images.Select(f => new Dictionary<string, string>
                {
                    ["image_url"] = ImageUrl(f),
                    ["little_image_url"] = ThumbUrl(f),
                    ["link_url"] = ImageUrl(f)
                }).ToList()
            };
        }

        object StarDay()
        {
            List<string> images = Images();
            return new Dictionary<string, object>
            {
                ["status"] = images.Count > 0 ? "OK" : "ERROR",
                ["data"] = images.Select(f => new Dictionary<string, string>
                {
                    ["little_image_url"] = ThumbUrl(f),
                    ["medium_image_url"] = ImageUrl(f),
                    ["normal_image_url"] = ImageUrl(f)
                }).ToList()
            };
        }

        // The images whose file name contains any of the keywords (case-insensitive); none for no keyword.
        object Search(string key)
        {
            string[] words = key.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            List<Dictionary<string, string>> found = Images()
                .Where(f => words.Any(w => f.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(f => new Dictionary<string, string> { ["imgurl"] = ImageUrl(f) })
                .ToList();
            return new Dictionary<string, object> { ["searchResultList"] = found };
        }

        void SendJson(HttpListenerContext ctx, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, JsonOptions));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        void SendImage(HttpListenerContext ctx, string file)
        {
            string full = Path.Combine(ImagesFolder, file);
            if (file.Length == 0 || file != Path.GetFileName(file) || !Images().Contains(file))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(full);
            string ext = Path.GetExtension(file).ToLowerInvariant();
            ctx.Response.ContentType = ext == ".png" ? "image/png" : "image/jpeg";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq);
                string v = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                result[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
            }
            return result;
        }
    }
}
