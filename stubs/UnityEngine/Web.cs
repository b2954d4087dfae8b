// Stand-in for the Unity engine API: WWW (real HTTP GET/POST through System.Net.Http, and file://
// reads) and WWWForm (url-encoded form fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0)
                body.Append('&');
            body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? string.Empty));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
    }

    // Starts the request when made; yield it (or poll isDone) to wait for the answer.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Task task;
        private byte[] data;
        private string errorText;
        private Texture2D tex;
        private AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                task = Task.FromResult(ReadFile(url.Substring("file://".Length)));
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                task = Send(url, postData, headers);
            else
            {
                errorText = "Unsupported URL: " + url;
                task = Task.CompletedTask;
            }
        }

        /// <summary>
        /// Both overloads ignore the version or hash and never cache anything, unlike Unity, which
        /// reuses a cached copy when the version matches.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }

        public static string EscapeURL(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// This stub reports only 0 or 1, unlike Unity, which reports fractional download progress.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }

        public string error { get { return isDone ? errorText : null; } }
        public byte[] bytes { get { return isDone && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                // This stub builds the texture once and returns the same one afterwards, whereas
                // Unity allocates a new Texture2D on every read.
                if (tex == null)
                {
                    tex = new Texture2D(8, 8);
                    tex.LoadImage(bytes);
                }
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && isDone && errorText == null)
                    bundle = new AssetBundle(Path.GetFileName(new Uri(url).AbsolutePath), data, url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Path.GetDirectoryName(Uri.UnescapeDataString(url.Substring("file://".Length))) : null);
                return bundle;
            }
        }

        private bool ReadFile(string path)
        {
            try
            {
                data = File.ReadAllBytes(Uri.UnescapeDataString(path));
            }
            catch (Exception e)
            {
                errorText = "Couldn't open file " + path + ": " + e.Message;
            }
            return true;
        }

        private async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
                {
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                contentType = h.Value;
                            else
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                            errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                errorText = e.GetBaseException().Message;
            }
        }

        /// <summary>
        /// The body is empty here, unlike Unity, where Dispose aborts an unfinished request.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
