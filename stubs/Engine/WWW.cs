// Stand-in for Unity's WWW: an HttpClient GET started at once on a task (file:// read from disk). URLs whose
// host ends in ".example" go to Device.WebHost (scheme, host and port replaced) or fail as an unknown host.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private static int pending;

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private volatile float received;
        private byte[] data;
        private string failure;
        private int status;
        private string reason;

        public string url { get; private set; }

        // Downloads not finished yet, for the host and tests.
        public static int Pending { get { return Volatile.Read(ref pending); } }

        public WWW(string url)
        {
            this.url = url;
            Interlocked.Increment(ref pending);
            Task.Run(Fetch);
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so every call downloads again, unlike
        /// Unity, which keeps the downloaded asset bundle in its cache and reuses it for the same
        /// URL and version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : received; } }
        public override bool keepWaiting { get { return !done; } }

        public string error
        {
            get
            {
                if (!done) return null;
                if (failure != null) return failure;
                return status >= 400 ? status + " " + reason : null;
            }
        }

        public byte[] bytes
        {
            get { return WaitUntilDone() && failure == null ? data : new byte[0]; }
        }

        public string text
        {
            get
            {
                if (!WaitUntilDone() || failure != null || data == null) return "";
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }

        // A new texture on every call, as in Unity; data that is no image leaves the 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                if (!WaitUntilDone()) return new Texture2D(2, 2);
                if (failure != null) return null;
                var t = new Texture2D(2, 2);
                t.LoadImage(data);
                return t;
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }

        private bool WaitUntilDone()
        {
            if (done) return true;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                while (!done) Thread.Sleep(1);
                return true;
            }
            Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\n" +
                "You need to yield the download or wait until isDone returns true.");
            return false;
        }

        private async Task Fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
                    return;
                }
                if (!Device.InternetReachable) throw new HttpRequestException("Cannot resolve destination host");
                if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(Device.WebHost)) throw new HttpRequestException("Cannot resolve destination host");
                    var host = new Uri(Device.WebHost);
                    uri = new UriBuilder(uri) { Scheme = host.Scheme, Host = host.Host, Port = host.Port }.Uri;
                }
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    status = (int)response.StatusCode;
                    reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                    long total = response.Content.Headers.ContentLength ?? 0;
                    using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        var buffer = new MemoryStream();
                        var chunk = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            if (total > 0) received = Math.Min(0.99f, (float)buffer.Length / total);
                        }
                        data = buffer.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
                Interlocked.Decrement(ref pending);
            }
        }
    }
}
