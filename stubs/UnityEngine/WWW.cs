// Stand-in for UnityEngine.WWW: fetches file:// addresses (read at once) and loopback http:// ones (in the
// background); any other address finishes with `error` set and no network is touched. Yielded in a coroutine it
// waits until isDone (a CustomYieldInstruction).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;
        byte[] data = new byte[0];

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return done; } }
        public byte[] bytes { get { return data; } }
        /// <summary>The body as UTF-8 (a leading byte-order mark dropped).</summary>
        public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
        /// <summary>A new texture sized from the body's image header (8x8 when the body is not an image).</summary>
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(data); return t; } }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url)
        {
            this.url = url;
            Uri uri;
            // A relative file address is read from the project folder, as in the editor.
            if (url.StartsWith("file://") && !url.StartsWith("file:///")) ReadFile(Path.Combine(Engine.ResourcesPath, "..", "..", url.Substring(7)));
            else if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) Finish(null, "Invalid URL: " + url);
            else if (uri.IsFile) ReadFile(uri.LocalPath);
            else if (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback) Task.Run(() => Fetch(uri));
            else Finish(null, "Cannot connect to destination host (only file:// and loopback http:// are served here)");
        }

        void ReadFile(string path)
        {
            try { Finish(File.ReadAllBytes(path), null); }
            catch (Exception e) { Finish(null, "Couldn't open file " + path + ": " + e.Message); }
        }

        async Task Fetch(Uri uri)
        {
            try
            {
                using (var response = await client.GetAsync(uri))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e) { Finish(null, e.Message); }
        }

        void Finish(byte[] body, string err) { data = body ?? new byte[0]; error = err; done = true; }
    }
}
