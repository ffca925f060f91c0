// Stand-in for the Unity engine: WWW over real HTTP (HttpClient) and AssetBundle in the stand-in's own format (a zip of named text assets).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A download; a coroutine that yields it waits until isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task m_task;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_headers = new Dictionary<string, string>();
        AssetBundle m_bundle;
        bool m_wantBundle;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                    {
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
            m_task = Send(req);
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using var resp = await s_client.SendAsync(req).ConfigureAwait(false);
                var bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                headers["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                m_headers = headers;
                m_bytes = bytes;
                if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e) { m_error = e.InnerException?.Message ?? e.Message; }
            finally { m_done = true; }
        }

        /// <summary>
        /// The version and crc are ignored and nothing is cached, unlike Unity, which keeps the
        /// bundle by version and checks the crc.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) => new WWW(url) { m_wantBundle = true };

        public string url { get; }
        public bool isDone => m_done;
        public override bool keepWaiting => !m_done;
        public string error => m_done ? m_error : null;
        public string text => m_done ? Encoding.UTF8.GetString(m_bytes) : "";
        public Dictionary<string, string> responseHeaders => m_done ? m_headers : new Dictionary<string, string>();
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_done || m_error != null) return null;
                if (m_bundle == null)
                {
                    try { m_bundle = AssetBundle.LoadFromMemory(m_bytes); }
                    catch (InvalidDataException) { if (m_wantBundle) m_error = "The asset bundle can't be decoded."; }
                }
                return m_bundle;
            }
        }
        /// <summary>
        /// Empty in this stub, unlike Unity, whose Dispose aborts the download and frees it; here
        /// the request runs on.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>An asset bundle in the stand-in's format: a zip whose entries are text assets named by their file names.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_assets = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            using var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read);
            foreach (var entry in zip.Entries)
            {
                using var s = entry.Open();
                var ms = new MemoryStream();
                s.CopyTo(ms);
                bundle.m_assets[Path.GetFileNameWithoutExtension(entry.FullName)] = ms.ToArray();
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            string key = Path.GetFileNameWithoutExtension(name);
            // Only TextAsset can be loaded here; Unity loads an asset of any type the bundle
            // holds.
            return m_assets.TryGetValue(key, out var b) && type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(key, b) : null;
        }
        /// <summary>
        /// The argument is ignored: Unity's Unload(true) also destroys the objects loaded from the
        /// bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => DestroyImmediate(this);
    }
}
